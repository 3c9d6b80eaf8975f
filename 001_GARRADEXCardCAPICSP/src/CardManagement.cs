/*
 * Runs the external helper GemWrapperInterface.exe either to check whether a card needs healing or
 * to repair it. Both entry points find the GCLIB.DLL path in the registry and derive the
 * GEMHEAL.DLL path beside it. They then join the paths, reader name, PIN, an expanded configured
 * path and a command word with ArgumentSeperator, encrypt that string with EncryptionHelper, and
 * pass it quoted as the only argument. The helper's standard output is read in full and parsed as
 * an integer, which decides the return value. Every exception is logged and turned into a negative
 * result.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using GARRADEX.NeoCrossCutter;
using NLog;
using Registry = Microsoft.Win32.Registry;

namespace GARRADEX.CardCAPICSP
{
  internal class CardManagement
  {
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Separator placed between the six fields of the helper argument.
    /// </summary>
    private static          String ArgumentSeperator = " / ";
    private static          String GemWrapperInterface = "GemWrapperInterface.exe";

    public static bool CheckCard(string readerName, SecureString pin)
    {
      int    result = 0;
      string outData;
      Process proc = null;
      ProcessStartInfo procInfo = null;
      string argument = null;
      
      try
      {
        uint   errorCode = 0;

        var gemKey    = ConfigReader.Instance.GetString(ConfigurationKeys.GemHealKey);
        var gemValue  = ConfigReader.Instance.GetString(ConfigurationKeys.GemHealValue);
        var weDevPath = Environment.ExpandEnvironmentVariables(ConfigReader.Instance.GetString(ConfigurationKeys.GemHealPath));

        string regGclibSafenetValue = "";
        string regGclibValue = "";
        string gclibDLLPath = "";
        string gemhealDLLPath = "";
        
        // The configured key is tried first, and the X64 key only when that yields null or empty.
        // A non-string value makes the cast throw, which CheckCard reports as false.
        regGclibSafenetValue = (string) Registry.GetValue(gemKey, gemValue, null);
        if (string.IsNullOrEmpty(regGclibSafenetValue))
        {
            regGclibValue = (string) Registry.GetValue(ConfigReader.Instance.GetString(ConfigurationKeys.GemHealKeyX64),
                                                             gemValue, null);
            gclibDLLPath = regGclibValue;
        }
        else
        {
            gclibDLLPath = regGclibSafenetValue;
        }

        if (!string.IsNullOrEmpty(gclibDLLPath))
        {
            // The replacement is case-sensitive: a path spelled in another case, or without
            // GCLIB.DLL, is passed unchanged as the gemheal path.
            gemhealDLLPath = gclibDLLPath.Replace("GCLIB.DLL", "GEMHEAL.DLL");

            if (!string.IsNullOrEmpty(gemhealDLLPath))
            {

                procInfo                       = new ProcessStartInfo();
                procInfo.FileName              = GemWrapperInterface;

                    // Field order is gclib path, gemheal path, trimmed reader name, plain PIN,
                    // expanded path, then CHECK. The helper receives only the encrypted form.
                    argument = gclibDLLPath + ArgumentSeperator +
                                     gemhealDLLPath + ArgumentSeperator +
                                     readerName.Trim() + ArgumentSeperator +
                                     ConvertToUnsecureString(pin) + ArgumentSeperator +
                                     weDevPath + ArgumentSeperator +
                                     "CHECK";
                    procInfo.Arguments = "\"" + EncryptionHelper.Encrypt(argument) + "\"";
                    argument = null;
                procInfo.WindowStyle           = ProcessWindowStyle.Hidden;
                procInfo.UseShellExecute       = false;
                procInfo.RedirectStandardOutput = true;
                
                proc                       = Process.Start(procInfo);
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                
                // Standard output is read to the end before WaitForExit, the usual order for a
                // redirected stream. This way the helper cannot block on a full pipe while this
                // side waits for it to exit.
                using (StreamReader reader = proc.StandardOutput)
                {
                    outData = reader.ReadToEnd();
                }
                
                proc.WaitForExit();

                // On a parse failure TryParse leaves result at 0, so an unreadable reply is
                // reported as no heal required.
                if (!Int32.TryParse(outData, out result))
                {
                    Logger.Error($"CardManagement: Attempted conversion of  '{(outData == null ? "<null>" : outData)}' failed.");
                }
            }
            else
            {
                Logger.Info($"CardManagement: GemHeal failed with error: gemheal dll path not found.");
            }
        }
        else
        {
            Logger.Info($"CardManagement: GemHeal failed with error: gclib dll path not found.");
        }

        // Only 0 and 1 are accepted: 1 returns true and 0 returns false. Any other number, such as
        // 2 or -1, is logged as a failure and returns false. Missing registry paths also leave
        // result at 0 and return false.
        if (result.Equals(0) || result.Equals(1))
        {
            Logger.Info($"CardManagement: GemHeal required = {result} (0 = No, NonZero = Yes).");
            return (result != 0);
        }

        Logger.Warn("CardManagement: GemHeal failed with error code {0}.", errorCode);
        return false;
      }
      catch (Exception e)
      {
        Logger.Error("CardManagement: GemHeal failed with exception.", e);
      }
      finally
      {
        argument  = null;
        procInfo  = null;
        if (proc != null)
        {
          // The process is closed and disposed on every path, including failures after it started.
          proc.Close();
          proc.Dispose();
        }
      }

      return false;
    }

    /// <summary>
    /// Returns 1 only when the helper prints an integer that parses to 1. Missing paths, other
    /// output, unparseable output or an exception all return 0.
    /// </summary>
    public static uint RepairCard(string readerName, SecureString pin)
    {
      uint retVal = 0;
      Process  proc     = null;
      ProcessStartInfo procInfo = null;
      string argument = null;

      try
      {
        var gemKey    = ConfigReader.Instance.GetString(ConfigurationKeys.GemHealKey);
        var gemValue  = ConfigReader.Instance.GetString(ConfigurationKeys.GemHealValue);
        var weDevPath = Environment.ExpandEnvironmentVariables(ConfigReader.Instance.GetString(ConfigurationKeys.GemHealPath));
        
        string regGclibSafenetValue = "";
        string regGclibValue = "";
        string gclibDLLPath = "";
        string gemhealDLLPath = "";
        string outData;
        int repairResult = 0;

        regGclibSafenetValue = (string) Registry.GetValue(gemKey, gemValue, null);
        if (string.IsNullOrEmpty(regGclibSafenetValue))
        {
            regGclibValue = (string) Registry.GetValue(ConfigReader.Instance.GetString(ConfigurationKeys.GemHealKeyX64), gemValue, null);
            gclibDLLPath = regGclibValue;
        }
        else
        {
            gclibDLLPath = regGclibSafenetValue;
        }

        if (!string.IsNullOrEmpty(gclibDLLPath))
        {
            gemhealDLLPath = gclibDLLPath.Replace("GCLIB.DLL", "GEMHEAL.DLL");

            if (!string.IsNullOrEmpty(gemhealDLLPath))
            {

                procInfo = new ProcessStartInfo();
                procInfo.FileName = GemWrapperInterface;

                    // Same field layout as CheckCard, ending with REPAIR.
                    argument = gclibDLLPath + ArgumentSeperator +
                                      gemhealDLLPath + ArgumentSeperator +
                                      readerName.Trim() + ArgumentSeperator +
                                      ConvertToUnsecureString(pin) + ArgumentSeperator +
                                      weDevPath + ArgumentSeperator +
                                      "REPAIR";
                
                    procInfo.Arguments = "\"" + EncryptionHelper.Encrypt(argument) + "\"";
                    argument = "";
                procInfo.WindowStyle = ProcessWindowStyle.Hidden;
                procInfo.UseShellExecute = false;
                procInfo.RedirectStandardOutput = true;

                proc = Process.Start(procInfo);
                
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                
                using (StreamReader reader = proc.StandardOutput)
                {
                    outData = reader.ReadToEnd();
                }
                
                proc.WaitForExit();

                if (!Int32.TryParse(outData, out repairResult))
                {
                    Logger.Error($"CardManagement: Attempted conversion of  '{(outData == null ? "<null>" : outData)}' failed.");
                }
            }
            else
            {
                Logger.Info($"CardManagement: GemHeal failed with error: gemheal dll path not found.");
            }
        }
        else
        {
            Logger.Info($"CardManagement: GemHeal failed with error: gclib dll path not found.");
        }
        
        if (repairResult == 1)
        {
          Logger.Info("Card Management: Repair Card, returning true (repair successful).");
          retVal = 1;
        }
        else
        {
          Logger.Info("Card Management: Repair Card, returning failed (repair failed).");
          retVal = 0;
        }

        return retVal;
      }
      catch (Exception e)
      {
        Logger.Error("CardManagement: GemHeal Repair failed with exception.", e);
        return retVal;
      }
      finally
      {
        argument  = null;
        procInfo  = null;
        if (proc != null)
        {
          proc.Close();
          proc.Dispose();
        }
      }
    }

    /// <summary>
    /// Copies the SecureString into an unmanaged Unicode buffer, builds a managed string from it,
    /// then zeroes and frees the buffer in finally. A null input throws ArgumentNullException,
    /// which both callers catch.
    /// </summary>
    private static String ConvertToUnsecureString(SecureString secureString)
    {
      if (secureString == null)
      {
        throw new ArgumentNullException("securePassword");
      }

      IntPtr unmanagedString = IntPtr.Zero;

      try
      {
        unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(secureString);

        return Marshal.PtrToStringUni(unmanagedString);
      }
      finally
      {
        Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
      }
    }
  }
}

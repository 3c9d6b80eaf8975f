/*
 * Reads a configured DWORD registry value and, when it holds a nonzero number, writes it back as
 * zero under the current user's hive. The key path and value name are read from configuration when
 * the object is created. CheckOTRegistryKey does the read and the decision, and ResetOTRegistryKey
 * does the write. An exception thrown during the read, the cast or the write is logged at Info
 * level and swallowed.
 */
namespace GARRADEX.CardCAPICSP
{
    using Microsoft.Win32;
    using GARRADEX.NeoCrossCutter;
    using NLog;
    using System;

    public class OTRegistryChecker
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly string _oberthurRegistryKey = ConfigReader.Instance.GetString(ConfigurationKeys.OberthurRegistryKey);
        private readonly string _oberthurRegistryValueName = ConfigReader.Instance.GetString(ConfigurationKeys.OberthurRegistryValueName);

        public void CheckOTRegistryKey()
        {
            int keyValue = 0;
            try
            {
                // Registry.GetValue returns the null default when the value, or the whole key, is
                // absent, so a missing entry leaves nothing to reset and nothing is logged.
                object returnValue = Registry.GetValue(_oberthurRegistryKey, _oberthurRegistryValueName, null);

                if (returnValue != null)
                {
                    // The unboxing cast works only for a DWORD; a string or QWORD value throws
                    // InvalidCastException, which lands in the catch below.
                    keyValue = (int)returnValue;
                    Logger.Debug(string.Format("Read oberthur registry key - value is: {0}", keyValue));

                    if (keyValue != 0)
                    {
                        ResetOTRegistryKey();
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Info("Couldn't reset the oberthur registry key.  Exception is:  - " + exception.Message);
            }
        }

        private void ResetOTRegistryKey()
        {
            // GetValue needs the full path including the hive name, but OpenSubKey on CurrentUser
            // needs a relative one, so only this exact prefix is stripped.
            string subKeyName = _oberthurRegistryKey.Replace(@"HKEY_CURRENT_USER\","");
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(subKeyName, true))
            {
                // If the subkey cannot be opened, nothing is written and no error is reported.
                if (rk != null)
                    rk.SetValue(_oberthurRegistryValueName, 0, RegistryValueKind.DWord);
            }
        }
    }
}

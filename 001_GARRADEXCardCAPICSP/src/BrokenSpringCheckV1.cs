/*
 * Periodically checks each reader whose card is marked active and present. It reads the card's
 * GUID through the Windows CAPI smart card provider and compares it with the value stored on the
 * card object. A changed value, or repeated read failures, counts as card removal: the reader is
 * told the card is gone and set listening again. brokenSpringCheck drives this, while
 * ReadSerialNumber does the native reads and updates the retry counter that the handler inspects.
 * When the configured registry value could be read at construction, a mismatch only counts as
 * removal while that value stays unchanged.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using GARRADEX.NeoCrossCutter;
using NLog;
using Registry = Microsoft.Win32.Registry;

namespace GARRADEX.CardCAPICSP
{
  public class BrokenSpringCheckV1
  {
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private readonly ICardReaderListener _cardReaderListener;
    /// <summary>
    /// Set only when the configured registry value was read in the constructor. It enables the
    /// extra registry comparison on serial mismatches.
    /// </summary>
    private          bool _oberthurRegistryNeedsChecking;
    private          int _oberthurRegistryOriginalValue;
    /// <summary>
    /// Starts at 0 and is updated with each registry value read during a mismatch, so the next
    /// mismatch can compare against the previous reading.
    /// </summary>
    private          int _oberthurRegistryLastValue;

    private readonly object _monitorLockObject = new object();
    private readonly string _oberthurRegistryKey       = ConfigReader.Instance.GetString(ConfigurationKeys.OberthurRegistryKey);
    private readonly string _oberthurRegistryValueName = ConfigReader.Instance.GetString(ConfigurationKeys.OberthurRegistryValueName);

    /// <summary>
    /// Sentinel returned by ReadSerialNumber on any native failure, which the handler tells apart
    /// from a real hex GUID.
    /// </summary>
    private const  string  ERROR = "CryptoError";
    /// <summary>
    /// One counter shared by all readers. Failed reads increment it and a no-smart-card error sets
    /// it to 5. It is reset to 0 on a successful read or when removal is declared.
    /// </summary>
    private        int _retrycount;

    public BrokenSpringCheckV1(ICardReaderListener cardReaderListener)
    {
      _cardReaderListener = cardReaderListener;

      try
      {
        var oberthurRegistryValue = Registry.GetValue(_oberthurRegistryKey, _oberthurRegistryValueName, null);
        if (oberthurRegistryValue != null)
        {
          // The cast expects an integer value. Any other type throws and lands in the catch, which
          // leaves the registry check disabled.
          _oberthurRegistryOriginalValue = (int) oberthurRegistryValue;
          _oberthurRegistryNeedsChecking = true;
          Logger.Debug(string.Format("Read oberthur registry key - original value is: {0}", _oberthurRegistryOriginalValue));
        }
      }
      catch
      {
        Logger.Debug(string.Format("Couldn't read the oberthur registry key, so don't check it in broken spring check"));
      }
    }

    public void brokenSpringCheck(Object sender, EventArgs e)
    {
      // Waits at most 200 ms for a previous run to finish. If that run is still going, this tick
      // is skipped and logged rather than queued.
      if (Monitor.TryEnter(_monitorLockObject, 200))
      {
        try
        {
          List<SmartCardReader> readers = _cardReaderListener.Readers;
          if (readers.Count > 0)
          {
            Logger.Debug("Starting broken spring check.");
          }

          foreach (SmartCardReader reader in readers)
          {
            if (reader != null)
            {
              SmartCardCertificateProvider cardcert = reader.SmartCard as SmartCardCertificateProvider;
              if (cardcert != null)
              {
                if (cardcert.IsCardActiveAndPresent)
                {
                  // Whole seconds since the card was last read. The check runs only once this
                  // reaches the configured poll time: with a poll time of 30 and 25 s elapsed, the
                  // result is 5 and the reader is skipped this tick.
                  var elapsed = (int) (DateTimeOffset.UtcNow - cardcert.LastRead).TotalSeconds;
                  if (ConfigReader.Instance.GetInt32(ConfigurationKeys.BrokenSpringPollTime) - elapsed <= 0)
                  {
                    if (cardcert.CardReaderName != null)
                    {
                      Logger.Debug("Performing broken spring check on active card reader...");
                      string serialnumber = ReadSerialNumber(cardcert.CardReaderName);

                      Logger.Debug(string.Format("SmartCard: Smart Card Id:  {0}, reader: {1}, serial number: {2}", cardcert.Id, reader.ReaderName, serialnumber));

                      // An ERROR result goes to the retry branch below, and any other string is a
                      // GUID read from the card.
                      if (serialnumber != ERROR)
                      {
                        if (serialnumber == null)
                        {
                          // Card removed
                          Logger.Debug(string.Format("SmartCard: Smart Card can no longer be read, Id:  {0}, reader: {1}", cardcert.Id, reader.ReaderName));
                          _retrycount = 0;
                          reader.OnCompleteSmartcardRemove();
                          reader.StartListening();
                        }
                        else
                        {
                          // The first successful read only records the GUID, and later reads are
                          // compared against it.
                          if (cardcert.SerialNumber == null)
                          {
                            cardcert.SerialNumber = serialnumber;
                          }
                          else
                          {
                            if (cardcert.SerialNumber != serialnumber)
                            {
                              Logger.Debug(string.Format("SmartCard: Mismatch between Smart Card serial number, Id:  {0}, reader: {1}, Old serial number: {2}, New serial number: {3}",
                                                         cardcert.Id,
                                                         reader.ReaderName, cardcert.SerialNumber, serialnumber));

                              var checkRegistry = true;

                              // Check whether to check the registry, only happens for oberthurs
                              if (_oberthurRegistryNeedsChecking)
                              {
                                try
                                {
                                  var oberthurRegistryValue = Registry.GetValue(_oberthurRegistryKey, _oberthurRegistryValueName, null);
                                  Logger.Debug(string.Format("Read oberthur registry key - value is now: {0}", oberthurRegistryValue));
                                  if (oberthurRegistryValue != null)
                                  {
                                    // Removal is suppressed unless the current registry value
                                    // equals both the value seen at construction and the one read
                                    // at the previous mismatch. The last value starts at 0, so
                                    // with a non-zero original the first mismatch is not acted on.
                                    // It only records the value, and a repeated mismatch with the
                                    // value unchanged then removes the card.
                                    if ((int) oberthurRegistryValue != _oberthurRegistryOriginalValue || (int) oberthurRegistryValue != _oberthurRegistryLastValue)
                                    {
                                      checkRegistry = false;
                                    }

                                    _oberthurRegistryLastValue = (int) oberthurRegistryValue;
                                  }
                                }
                                catch
                                {
                                  Logger.Debug(string.Format("Couldn't read the oberthur registry key in the broken spring poll"));
                                  // A registry value that cannot be read also suppresses removal
                                  // for this tick.
                                  checkRegistry = false;
                                }
                              }

                              if (checkRegistry)
                              {
                                // It really is true. It's a different serial number - the card has been removed.
                                Logger.Debug(string.Format("SmartCard: Smart Card can no longer be read, Id:  {0}, reader: {1}", cardcert.Id, reader.ReaderName));
                                _retrycount = 0;
                                reader.OnCompleteSmartcardRemove();
                                reader.StartListening();
                              }
                            }
                          }
                        }
                      }
                      else
                      {
                        // Acts only after more than three failures. With ordinary errors, the
                        // fourth consecutive failed read removes the card. A no-smart-card error
                        // sets the counter to 5, so removal happens on that same tick.
                        if (_retrycount > 3)
                        {
                          _retrycount = 0;
                          Logger.Debug(string.Format("SmartCard: Smart Card can no longer be read, Id:  {0}, reader: {1}", cardcert.Id, reader.ReaderName));
                          reader.OnCompleteSmartcardRemove();
                          reader.StartListening();
                        }
                      }
                    }
                  }

                  // Yields the rest of the time slice between readers.
                  Thread.Sleep(0);
                }
              }
            }
          }
        }
        finally
        {
          Monitor.Exit(_monitorLockObject);
        }
      }
      else
      {
        Logger.Debug("Broken spring check - can't get access to monitor.");
      }
    }

    /// <summary>
    /// Opens a silent CAPI context on the named reader, reads PP_SMARTCARD_GUID into a 16-byte
    /// buffer and returns it as 32 lowercase hex characters, or ERROR on failure. Every path
    /// releases the context it acquired.
    /// </summary>
    private string ReadSerialNumber(string ReaderName)
    {
      IntPtr  hCryptProv   = IntPtr.Zero;
      uint    size         = 30;
      byte[]  pbData       = new byte[16];
      // Builds a container name of the form \\.\reader\ so the provider binds to that specific
      // reader.
      string  callstring   = string.Format("\\\\.\\{0}\\", ReaderName);
      int     removedError = (int) SCardFunctionReturnCodes.SCARD_E_NO_SMARTCARD;

      if (!NativeCryptoMethods.CryptAcquireContext(ref hCryptProv, callstring, "Microsoft Base Smart Card Crypto Provider", NativeCryptoMethods.ProvType.PROV_RSA_FULL, NativeCryptoMethods.ProviderFlags.CRYPT_SILENT))
      {
        var exc = new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
        Logger.Error(string.Format("ReadSerialNumber: CryptAcquireContext resulted in error: {0}", exc.Message), exc);
        // SCARD_E_UNEXPECTED failures are not counted toward the retry limit.
        if (exc.NativeErrorCode != (int) SCardFunctionReturnCodes.SCARD_E_UNEXPECTED)
        {
          _retrycount++;
        }

        if (exc.NativeErrorCode == removedError)
        {
          _retrycount = 5;
        }

        if (hCryptProv != IntPtr.Zero)
        {
          NativeCryptoMethods.CryptReleaseContext(hCryptProv, 0);
          hCryptProv = IntPtr.Zero;
        }

        return ERROR;
      }

      if (!NativeCryptoMethods.CryptGetProvParam(hCryptProv, NativeCryptoMethods.ProvParam.PP_SMARTCARD_GUID, pbData, ref size, 0))
      {
        var exc = new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
        Logger.Error(string.Format("ReadSerialNumber: CryptGetProvParam resulted in error: {0}", exc.Message), exc);
        _retrycount++;

        if (hCryptProv != IntPtr.Zero)
        {
          NativeCryptoMethods.CryptReleaseContext(hCryptProv, 0);
          hCryptProv = IntPtr.Zero;
        }

        return ERROR;
      }

      var hex = new StringBuilder(pbData.Length * 2);
      foreach (byte b in pbData)
      {
        hex.AppendFormat("{0:x2}", b);
      }

      if (hCryptProv != IntPtr.Zero)
      {
        NativeCryptoMethods.CryptReleaseContext(hCryptProv, 0);
        hCryptProv = IntPtr.Zero;
      }

      // A good read clears the failure count for all readers, since the counter is shared.
      _retrycount = 0;

      return hex.ToString();
    }
  }
}

/*
 * Watches the Windows smart card service for readers being attached or detached and keeps the
 * listener's list of connected reader names in step. ListenForCardReaderChangesViaGetStatusChange
 * loops while the listener is listening. Each pass it makes sure it holds a valid context, waits
 * on the PnP notification pseudo-reader with SCardGetStatusChange, and on a change rebuilds
 * ConnectedReaderNames through GetConnectedCardReaderNames before asking the listener to drop and
 * add devices. When the service is cancelled, missing or stopped, it clears the list, releases the
 * context and waits for the service before going round again.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using NLog;
using TaltaRen;

namespace GARRADEX.CardCAPICSP
{
  public class CardReaderDetectionPnP
  {
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private readonly        ICardReaderListener        _cardReaderListener;

    public CardReaderDetectionPnP(ICardReaderListener cardReaderListener)
    {
      _cardReaderListener = cardReaderListener;
    }

    /// <summary>
    /// True only for NT platform version 6.1.
    /// </summary>
    private Boolean IsThisWindows7()
    {
      Boolean isWindows7 = false;

      OperatingSystem osInfo  = Environment.OSVersion;
      Version         verInfo = osInfo.Version;

      if (osInfo.Platform == PlatformID.Win32NT && verInfo.Major == 6 && verInfo.Minor == 1)
      {
        isWindows7 = true; // is Win7
      }

      return isWindows7;
    }

    /// <summary>
    ///     Listens for card reader changes via SCardGetStatusChange method. A change of state of the smart
    ///     card readers will indicate the addition or removal of card readers (amongst other events).
    /// </summary>
    public void ListenForCardReaderChangesViaGetStatusChange()
    {
      SCardFunctionReturnCodes winRes             = SCardFunctionReturnCodes.SCARD_S_SUCCESS;
      uint                     dwCurrentState     = 0;
      IntPtr                   phContext          = IntPtr.Zero;
      // Special reader name that SCardGetStatusChange treats as the plug-and-play notifier. The
      // upper 16 bits of its event state hold the reader count.
      String                   readerNotification = @"\\?PnP?\Notification";
      uint                     dwEventState       = 0;
      uint                     dwTimeout          = 100;
      int                      iWait              = 0;
      uint                     dwCurrentCount;
      uint                     dwNewCount;
      Boolean                  waitForSCardSvcToStart = false;

      SCARD_READERSTATE[] readerState = null;
      try
      {
        readerState = new SCARD_READERSTATE[1];
        do
        {
          if (waitForSCardSvcToStart)
          {
            Logger.Debug("Waiting for Smart Card Service Completed");
            waitForSCardSvcToStart = false;
            // Reset to 0 so the next status call reports the current state straight away instead
            // of waiting for a further change.
            dwCurrentState         = 0;
            // Clearing the names before RemoveDevicesNoLongerConnected treats every reader as gone
            // while the service is down.
            _cardReaderListener.ConnectedReaderNames.Clear();
            _cardReaderListener.RemoveDevicesNoLongerConnected();

            if (phContext != IntPtr.Zero)
            {
              NativeWinSCardMethods.SCardReleaseContext(phContext);
            }

            phContext = IntPtr.Zero;

            if (IsThisWindows7())
            {
              // Adds a half-second pause, on Windows 7 only, before waiting for the service.
              Thread.Sleep(500);
            }

            // The timeout is the configured retry count in seconds, so 5 gives 5000 ms. On
            // failure, continue jumps to the loop condition, and because the flag is already
            // cleared, the next pass tries to establish a new context.
            winRes = NativeWinSCardMethods.WaitForSmartCardService((uint) (NativeWinSCardMethods.smartCardServiceUnavailableRetryCount * 1000));
            if (winRes != SCardFunctionReturnCodes.SCARD_S_SUCCESS)
            {
              continue;
            }

            Logger.Debug("Wait for Smart Card Service Completed");
          }

          // On the first pass phContext is still zero, so this check fails and a context is
          // established below.
          winRes = NativeWinSCardMethods.SCardIsValidContext(phContext);
          if (winRes != SCardFunctionReturnCodes.SCARD_S_SUCCESS)
          {
            phContext = IntPtr.Zero;

            if (winRes == SCardFunctionReturnCodes.SCARD_E_SYSTEM_CANCELLED ||
                winRes == SCardFunctionReturnCodes.SCARD_E_NO_SERVICE ||
                winRes == SCardFunctionReturnCodes.SCARD_E_SERVICE_STOPPED)
            {
              waitForSCardSvcToStart = true;
              continue;
            }

            Logger.Warn("SCardIsValidContext failed. Error Code: " + NativeWinSCardMethods.WinScardErrorString(winRes) + ". Attempting to reaquire Context...");

            winRes = NativeWinSCardMethods.SCardEstablishContext(SCardScope.SCARD_SCOPE_USER,
                                                                 IntPtr.Zero,
                                                                 IntPtr.Zero,
                                                                 out phContext);
            // If a context cannot be established, the loop falls back to the service-wait path on
            // its next pass.
            if (winRes != SCardFunctionReturnCodes.SCARD_S_SUCCESS)
            {
              phContext = IntPtr.Zero;
              waitForSCardSvcToStart = true;
              continue;
            }

            Logger.Info("SCardEstablishContext successfully acquired context.");
          }

          readerState[0].szReader       = readerNotification;
          readerState[0].pvUserData     = IntPtr.Zero;
          readerState[0].dwEventState   = 0;
          readerState[0].cbAtr          = 0;
          readerState[0].rgbAtr         = null;
          // Fields are reset before every call because SCardGetStatusChange writes the event state
          // and ATR into the struct. dwCurrentState carries the last known state, so the call
          // returns early only when something differs from it.
          readerState[0].dwCurrentState = dwCurrentState;

          winRes = NativeWinSCardMethods.SCardGetStatusChange(phContext, dwTimeout, readerState, 1);
          if (winRes != SCardFunctionReturnCodes.SCARD_S_SUCCESS && winRes != SCardFunctionReturnCodes.SCARD_E_TIMEOUT)
          {
            if (winRes == SCardFunctionReturnCodes.SCARD_E_SYSTEM_CANCELLED ||
                winRes == SCardFunctionReturnCodes.SCARD_E_NO_SERVICE ||
                winRes == SCardFunctionReturnCodes.SCARD_E_SERVICE_STOPPED)
            {
              waitForSCardSvcToStart = true;
              iWait = 0;
            }
            else
            {
              string errMessage = Utilities.__FUNCTION__ + " : Failed during SCardGetStatusChange - " + NativeWinSCardMethods.WinScardErrorString(winRes);
              Logger.Warn(errMessage);

              // On other errors the event state is taken as current, and the loop backs off by
              // sleeping 500 ms.
              dwCurrentState = readerState[0].dwEventState;
              iWait          = 500;//ms
            }
          }
          else
          {
            if (winRes == SCardFunctionReturnCodes.SCARD_S_SUCCESS)
            {
              dwEventState = readerState[0].dwEventState;
              // Reader counts come from the upper 16 bits: an event state of 0x00020000 plus flag
              // bits means two readers.
              dwCurrentCount = dwCurrentState >> 16;
              dwNewCount = dwEventState >> 16;
              Logger.Info($"A change of state occurred on card reader listener. Previous reader count was: {dwCurrentCount}, new reader count is: {dwNewCount}");
              
              dwCurrentState = dwEventState;
              // Storing the new state as current means the next call returns only on a further
              // change.
              readerState[0].dwCurrentState = dwEventState;

              // The list is rebuilt from scratch before the listener removes vanished readers and
              // adds new ones.
              _cardReaderListener.ConnectedReaderNames.Clear();
              try
              {
                _cardReaderListener.ConnectedReaderNames.AddRange(GetConnectedCardReaderNames(phContext));
              }
              catch (SmartCardException scEx)
              {
                Logger.Warn($"Failed to retrieve card reader names", scEx);
              }

              _cardReaderListener.RemoveDevicesNoLongerConnected();
              _cardReaderListener.AddNewCardReaders();
            }
          }
          
          if (iWait > 0)
          {
            Thread.Sleep(iWait);
          }
        } while (_cardReaderListener.IsListening);
      }
      catch (Exception ex)
      {
        Logger.Error(Utilities.__FUNCTION__ + " : Exception Occurred - " + ex.Message);
      }
      finally
      {
        if (phContext != IntPtr.Zero)
        {
          NativeWinSCardMethods.SCardReleaseContext(phContext);
          phContext = IntPtr.Zero;
        }
      }

      Logger.Debug($"leaving ListenForCardReaderChangesViaGetStatusChange. IsListenting state {_cardReaderListener.IsListening}");
    }

    /// <summary>
    ///     Returns a list of card reader names that are connected.
    /// </summary>
    private IEnumerable<String> GetConnectedCardReaderNames(IntPtr phContext)
    {
      // Returns the supported reader names without duplicates. Any error, including a zero
      // context, is logged and yields whatever was collected so far, so callers never see an
      // exception from here.
      List<String>             cardReaderNames    = new List<String>();
      uint                     dwReaders          = 0;
      IntPtr                   mszReaders         = IntPtr.Zero;
      SCardFunctionReturnCodes pcscFuncResult     = SCardFunctionReturnCodes.SCARD_S_OK;
      Int32                    dwReadersBytesSize = 0;
      String                   readerName         = null;
      Char                     readerTerminate    = '\0';
      Int32                    readerFirstNul     = -1;
      Boolean                  supportedReader    = false;

      try
      {
        if (phContext == IntPtr.Zero)
        {
          throw new SmartCardException("Supplied SCard Context is invalid.", SCardFunctionReturnCodes.SCARD_E_INVALID_HANDLE);
        }
        // UInt32.MaxValue is SCARD_AUTOALLOCATE. WinSCard allocates the multi-string itself,
        // returns its pointer in mszReaders and its length in characters in dwReaders, which is
        // why the buffer is freed with SCardFreeMemory in finally.
        dwReaders = UInt32.MaxValue;
        pcscFuncResult = NativeWinSCardMethods.SCardListReaders(phContext,
                                                                null,
                                                                ref mszReaders,
                                                                ref dwReaders);
        if (pcscFuncResult != SCardFunctionReturnCodes.SCARD_S_SUCCESS)
        {
          throw new SmartCardException(string.Format("Failed to get list of card readers. Error result: {0}", pcscFuncResult.ToString()), pcscFuncResult);
        }

        string raw_mszReaders = System.Runtime.InteropServices.Marshal.PtrToStringAuto(mszReaders, (Int32) dwReaders);
        dwReadersBytesSize = (Int32) dwReaders;
        readerName         = null;

        // The buffer holds NUL-terminated names followed by a final NUL, and dwReadersBytesSize
        // tracks the characters left. For names A and BB the buffer is A, NUL, B, B, NUL, NUL with
        // length 6. After A the count is 4 and the rest is BB, NUL, NUL; after BB it is 1 and only
        // the final NUL remains, which ends the loop.
        while (raw_mszReaders[0] != readerTerminate)
        {
          readerFirstNul = raw_mszReaders.IndexOf(readerTerminate);
          readerName     = raw_mszReaders.Substring(0, readerFirstNul);
          dwReadersBytesSize -= readerName.Length + 1;

          pcscFuncResult = NativeWinSCardMethods.isSupportedSmartCardReader(phContext, readerName, ref supportedReader);

          // A reader is kept only when the support check marks it supported and returns success or
          // one of three tolerated codes. Any other result skips that reader without stopping the
          // loop.
          if ((pcscFuncResult == SCardFunctionReturnCodes.SCARD_S_OK || pcscFuncResult == SCardFunctionReturnCodes.SCARD_E_UNSUPPORTED_FEATURE ||
               pcscFuncResult == SCardFunctionReturnCodes.SCARD_E_READER_UNAVAILABLE ||
               pcscFuncResult == SCardFunctionReturnCodes.SCARD_W_POTENTIAL_REDIRECTION_DETECTED) && supportedReader)
          {
            if (!cardReaderNames.Contains(readerName))
            {
              cardReaderNames.Add(readerName);
            }
          }

          // Move on to the next readerName, if any
          raw_mszReaders = raw_mszReaders.Substring(readerFirstNul + 1, dwReadersBytesSize);
        } // while (mszReaders[0] != '\0')
      }
      catch (Exception ex)
      {
        Logger.Error(ex.Message);
      }
      finally
      {
        if (phContext != IntPtr.Zero && mszReaders != IntPtr.Zero)
        {
          NativeWinSCardMethods.SCardFreeMemory(phContext, mszReaders);
        }
      }

      return cardReaderNames;
    }
  }
}

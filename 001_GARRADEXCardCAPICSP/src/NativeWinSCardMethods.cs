/*
 * Wraps the WinSCard smart-card API and one kernel32 wait call in static helpers that read a
 * card's ATR, decide whether a reader should be used, and wait for the Smart Card service to
 * start. One resource-manager context is held in the static _contextHandle and shared across
 * calls: GetSmartCardATR creates it or builds a new one, GetAttribArray frees WinSCard-allocated
 * buffers against it, and ReleaseActiveSCardContext drops it. GetSmartCardATRString builds on
 * GetSmartCardATR, which connects, reads the attribute through GetAttribArray and disconnects any
 * card handle it obtained. Failures come back as SCardFunctionReturnCodes values and are logged
 * rather than thrown.
 */
using GARRADEX.CardCAPICSP.HardwareProfiling;
using GARRADEX.NeoCrossCutter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using TaltaRen;

namespace GARRADEX.CardCAPICSP
{
    /// <summary>
    /// All methods and fields are static, so the shared context lives for the process unless
    /// ReleaseActiveSCardContext is called.
    /// </summary>
    internal class NativeWinSCardMethods
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Resource-manager context used by every method here; IntPtr.Zero means none is held.
        /// GetSmartCardATR replaces it when SCardIsValidContext rejects it. GetAttribArray passes
        /// it to SCardFreeMemory, so it must still be the context the card handle was connected
        /// under when that runs.
        /// </summary>
        private static IntPtr _contextHandle = IntPtr.Zero;

        //return value of SCARD_AUTOALLOCATE
        public static readonly UInt32 SCARD_AUTOALLOCATE = 0xffffffffU;
        /// <summary>
        /// Matches the Win32 value that makes WaitForSingleObject wait with no timeout;
        /// WaitForSmartCardService takes its timeout from the caller instead.
        /// </summary>
        public static readonly uint INFINITE = 0xffffffff;

        // Variable used for selecting the Smartcard T0 extra bytes transmit parameters.
        public static SCARD_IO_REQUEST g_rgSCardT0Pci = new SCARD_IO_REQUEST()
        {
            dwProtocol = (uint)SCardProtocol.SCARD_PROTOCOL_T0,
            cbPciLength = 8
        };
        // Variable used for selecting the Smartcard T1 extra bytes transmit parameters.
        public static SCARD_IO_REQUEST g_rgSCardT1Pci = new SCARD_IO_REQUEST()
        {
            dwProtocol = (uint)SCardProtocol.SCARD_PROTOCOL_T1,
            cbPciLength = 8
        };
        // Variable used for selecting the Smartcard Raw extra bytes transmit parameters.
        public static SCARD_IO_REQUEST g_rgSCardRawPci = new SCARD_IO_REQUEST()
        {
            dwProtocol = (uint)SCardProtocol.SCARD_PROTOCOL_RAW,
            cbPciLength = 8
        };
        /// <summary>
        /// Aliases under the Win32 macro names, each taking the value of the matching g_rgSCard*Pci
        /// field during type initialisation. Static initializers run in textual order, so the
        /// fields above must stay declared before these.
        /// </summary>
        public static SCARD_IO_REQUEST SCARD_PCI_T0 = g_rgSCardT0Pci;
        public static SCARD_IO_REQUEST SCARD_PCI_T1 = g_rgSCardT1Pci;
        public static SCARD_IO_REQUEST SCARD_PCI_RAW = g_rgSCardRawPci;

        /// <summary>
        /// Measured in seconds. GetSmartCardATR multiplies it by 1000 for the service wait, so the
        /// default of 20 gives a 20000 ms timeout on each retry.
        /// </summary>
        public static int _scardSrvRetryCount = 20;	// 20 seconds 

        /// <summary>
        /// Reads and writes the same public field, so setting either one changes the service wait.
        /// </summary>
        public static int smartCardServiceUnavailableRetryCount
        {
            get
            {
                return _scardSrvRetryCount;
            }
            set
            {
                _scardSrvRetryCount = value;
            }
        }

        /// <summary>
        /// Adds the prefix 'WinSCard: ' to the text Utilities.GetLastErrorMessage gives for the
        /// code, so log lines show which API failed. The overload below does the same for the enum
        /// by casting it to int.
        /// </summary>
        public static String WinScardErrorString(int retVal)
        {
            String e = Utilities.GetLastErrorMessage(retVal);
            e = String.Format("WinSCard: {0}", e);
            return e;
        }

        public static String WinScardErrorString(SCardFunctionReturnCodes retVal)
        {
            String e = Utilities.GetLastErrorMessage((int)retVal);
            e = String.Format("WinSCard: {0}", e);
            return e;
        }

        /// <summary>
        /// Returns the card's ATR bytes for readerName. It connects in shared mode with T0, T1 or
        /// raw allowed, reads SCARD_ATTR_ATR_STRING through GetAttribArray, and disconnects with
        /// SCARD_LEAVE_CARD. ATR and ATRsz are null and 0 on every failure path. A failed pass can
        /// retry: the retry releases _contextHandle, waits for the Smart Card service and
        /// establishes a fresh context.
        /// </summary>
        public static SCardFunctionReturnCodes GetSmartCardATR(String readerName, out byte[] ATR, out UInt32 ATRsz)
        {
            SCardFunctionReturnCodes retVal = SCardFunctionReturnCodes.SCARD_S_SUCCESS;
            bool retry = false;
            // retryCount grows only at the top of a pass that follows a failure, so up to 11
            // connect attempts occur: the first one plus ten retries.
            int retryCount = 0, MAX_RETRIES = 10;
            uint protocol = (uint)(SCardProtocol.SCARD_PROTOCOL_T0 | SCardProtocol.SCARD_PROTOCOL_T1 | SCardProtocol.SCARD_PROTOCOL_RAW); // Preferred protocols
            IntPtr activeProtocol = IntPtr.Zero;
            IntPtr cardHandle = IntPtr.Zero;

            // Set before the argument check because out parameters must be assigned on every
            // return.
            ATR = null;
            ATRsz = 0;

            if (String.IsNullOrEmpty(readerName))
            {
                return SCardFunctionReturnCodes.SCARD_E_INVALID_PARAMETER;
            }

            try
            {
                do
                {
                    // retry is cleared before the service wait. If the wait fails, continue jumps
                    // to the loop test, and the next pass goes straight to the context check
                    // without counting another retry.
                    if (retry)
                    {
                        retryCount++;
                        retry = false;

                        // release the stale resource manager context 
                        if (_contextHandle != IntPtr.Zero)
                        {
                            // The old context may belong to a stopped service. Dropping it makes
                            // the validity check below fail, which forces SCardEstablishContext.
                            SCardReleaseContext(_contextHandle);
                        }
                        _contextHandle = IntPtr.Zero;

                        // Wait for specified time for Smart Card service to be started by the OS.
                        retVal = WaitForSmartCardService((uint)(smartCardServiceUnavailableRetryCount * 1000));

                        if (retVal != SCardFunctionReturnCodes.SCARD_S_SUCCESS)
                        {
                            continue;
                        }
                    }
                    //check if context is valid.
                    retVal = SCardIsValidContext(_contextHandle);

                    //Establish communication context with WinSCard API
                    if (retVal != SCardFunctionReturnCodes.SCARD_S_SUCCESS)
                    {
                        // Reached whenever the validity check fails, including the first call,
                        // while _contextHandle is still zero. The user-scope context is written
                        // straight into the shared field, and a failure marks the pass for retry.
                        retVal = SCardEstablishContext(SCardScope.SCARD_SCOPE_USER, IntPtr.Zero, IntPtr.Zero, out _contextHandle);

                        if (retVal != SCardFunctionReturnCodes.SCARD_S_SUCCESS)
                        {
                            retry = true;
                            continue;
                        }
                    }

                    //connect to the specified smartcard
                    retVal = SCardConnect(_contextHandle, readerName, SCardShareMode.SCARD_SHARE_SHARED, protocol, out cardHandle, out activeProtocol);

                    // The three service codes drop any card handle and retry. A removed card is
                    // retried after a 100 ms pause until retryCount reaches MAX_RETRIES. Every
                    // other code, success included, sets retry, but the loop condition ends the
                    // loop on success, so the flag has no effect there.
                    switch (retVal)
                    {
                        //These error conditions all indicate the CardHandle is no longer valid so it must be released before trying again
                        case SCardFunctionReturnCodes.SCARD_E_NO_SERVICE:
                        case SCardFunctionReturnCodes.SCARD_E_SYSTEM_CANCELLED:
                        case SCardFunctionReturnCodes.SCARD_E_SERVICE_STOPPED:
                            if (cardHandle != IntPtr.Zero)
                            {
                                SCardDisconnect(cardHandle, SCardDisposition.SCARD_LEAVE_CARD);
                            }
                            cardHandle = IntPtr.Zero;
                            retry = true;
                            break;
                        case SCardFunctionReturnCodes.SCARD_W_REMOVED_CARD:
                            if (retryCount != MAX_RETRIES)
                            {
                                // Rewriting the code stops the loop condition, which ends on
                                // SCARD_W_REMOVED_CARD, from finishing early. On the last retry
                                // the original code is kept and is logged below as a warning.
                                retVal = SCardFunctionReturnCodes.SCARD_E_NOT_READY;
                                retry = true;
                                Thread.Sleep(100);
                            }
                            break;
                        default:
                            retry = true;
                            break;
                    }
                } while (retVal != SCardFunctionReturnCodes.SCARD_S_SUCCESS && retVal != SCardFunctionReturnCodes.SCARD_W_REMOVED_CARD && retryCount != MAX_RETRIES);

                //test card handle
                if (retVal != SCardFunctionReturnCodes.SCARD_S_SUCCESS)
                {
                    // A reader without a card is an expected state, so it is logged as a warning
                    // rather than an error.
                    if (retVal != SCardFunctionReturnCodes.SCARD_W_REMOVED_CARD)
                    {
                        Logger.Error(String.Format("Failed during SCardConnect - 0x{0:X} - {1}", retVal, WinScardErrorString(retVal)));
                    }
                    else
                    {
                        Logger.Warn("No Smart Card present in Reader '" + readerName + "'");
                    }
                }
                else
                {
                    // cardHandle stays open until the finally block, so the attribute is read over
                    // the live connection.
                    retVal = GetAttribArray(cardHandle, (uint)SCardAtrributes.SCARD_ATTR_ATR_STRING, out ATR, out ATRsz);
                    if (retVal != SCardFunctionReturnCodes.SCARD_S_SUCCESS)
                    {
                        Logger.Error(String.Format("Failed during SCardConnect - 0x{0:X} - {1}", retVal, WinScardErrorString(retVal)));
                        ATR = null;
                        ATRsz = 0;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Exception occurred  - " + e.Message);
                ATR = null;
                ATRsz = 0;
                // Any exception maps to SCARD_F_INTERNAL_ERROR. The finally block still
                // disconnects a handle obtained before the throw.
                retVal = SCardFunctionReturnCodes.SCARD_F_INTERNAL_ERROR;
            }
            finally
            {
                // Runs on success, failure and exception, so no card handle outlives this call.
                // The context in _contextHandle stays open for the next call.
                if (cardHandle != IntPtr.Zero)
                {
                    SCardDisconnect(cardHandle, SCardDisposition.SCARD_LEAVE_CARD);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Releases the shared context and clears the field, so the next GetSmartCardATR
        /// establishes a new one. It reports success whether or not a context was held and does not
        /// look at SCardReleaseContext's result.
        /// </summary>
        public static SCardFunctionReturnCodes ReleaseActiveSCardContext()
        {
            // release the stale resource manager context 
            if (_contextHandle != IntPtr.Zero)
            {
                SCardReleaseContext(_contextHandle);
            }

            _contextHandle = IntPtr.Zero;

            return SCardFunctionReturnCodes.SCARD_S_SUCCESS;
        }

        /// <summary>
        /// Returns the ATR as hex text from Utilities.ByteArrayToHexString, using a single space as
        /// the separator. ATR stays null unless GetSmartCardATR succeeds, and an exception caught
        /// here becomes SCARD_F_INTERNAL_ERROR.
        /// </summary>
        public static SCardFunctionReturnCodes GetSmartCardATRString(String readerName, out String ATR)
        {
            SCardFunctionReturnCodes retVal = SCardFunctionReturnCodes.SCARD_S_SUCCESS;
            ATR = null;
            byte[] atrBuf = null;
            uint atrBufSz = 0;

            if (String.IsNullOrEmpty(readerName))
            {
                return SCardFunctionReturnCodes.SCARD_E_INVALID_PARAMETER;
            }

            try
            {
                retVal = NativeWinSCardMethods.GetSmartCardATR(readerName, out atrBuf, out atrBufSz);
                if (retVal == SCardFunctionReturnCodes.SCARD_S_SUCCESS)
                {
                    // Format the Card ATR value to string
                    ATR = Utilities.ByteArrayToHexString(atrBuf, " ");
                }
            }
            catch (Exception e)
            {
                Logger.Error("Exception occurred - " + e.Message);

                return SCardFunctionReturnCodes.SCARD_F_INTERNAL_ERROR;
            }

            return retVal;
        }

        // Retrieve the additional SCARD attributes in an array
        public static SCardFunctionReturnCodes GetAttribArray(IntPtr hndCard, UInt32 attribID, out byte[] attribBuf, out UInt32 attribBufSz)
        {
            // Passing SCARD_AUTOALLOCATE as the length asks WinSCard to allocate the buffer
            // itself. On success localPtr receives its address, and this variable is overwritten
            // with the actual byte count.
            uint dSmartCardAutoAllocate = SCARD_AUTOALLOCATE;
            IntPtr localPtr = IntPtr.Zero;
            byte[] retBuf = null;
            SCardFunctionReturnCodes retVal = SCardFunctionReturnCodes.SCARD_S_SUCCESS;

            attribBuf = null;
            attribBufSz = 0;

            if (hndCard == IntPtr.Zero)
            {
                return SCardFunctionReturnCodes.SCARD_E_INVALID_VALUE;
            }

            try
            {

                // Retrieve the attribute value
                retVal = SCardGetAttrib(hndCard, attribID, ref localPtr, ref dSmartCardAutoAllocate);
                if (retVal == SCardFunctionReturnCodes.SCARD_S_SUCCESS)
                {
                    // A zero-length attribute leaves attribBuf null and attribBufSz 0 even though
                    // the call succeeded.
                    if (dSmartCardAutoAllocate > 0)
                    {
                        retBuf = new byte[dSmartCardAutoAllocate];
                        // The bytes are copied into managed memory before the native buffer is
                        // freed, so the returned array stays valid afterwards.
                        System.Runtime.InteropServices.Marshal.Copy(localPtr, retBuf, 0, (int)dSmartCardAutoAllocate);
                        attribBuf = retBuf;
                        attribBufSz = dSmartCardAutoAllocate;
                    }

                    if (localPtr != IntPtr.Zero)
                    {
                        // A buffer from auto-allocation goes back through SCardFreeMemory with a
                        // context, here the shared _contextHandle.
                        SCardFreeMemory(_contextHandle, localPtr);
                    }
                }
                else
                {
                    Logger.Error(String.Format("Failed SCardGetAttrib - 0x{0:X} - {1}", retVal, WinScardErrorString(retVal)));
                }
            }
            catch (Exception e)
            {
                Logger.Error("Exception occurred - " + e.Message);

                // Covers an exception thrown after the call succeeded, for example from
                // Marshal.Copy, which would otherwise leave the WinSCard buffer allocated.
                if (localPtr != IntPtr.Zero)
                {
                    SCardFreeMemory(_contextHandle, localPtr);
                }

                retVal = SCardFunctionReturnCodes.SCARD_F_UNKNOWN_ERROR;
            }

            return retVal;
        }

        /// <summary>
        /// Decides whether readerName may be used and reports the answer in supportedReader. The
        /// return code says how the decision was reached, so a rejected reader can still return
        /// SCARD_S_SUCCESS. Checks run in this order: empty name, configured denied list, the
        /// description-check switch, Windows version, then device instance ID, device description
        /// and hardware IDs. Early exits throw, and the catch block turns the retVal and
        /// unsupportedReaderReason already set into the final answer.
        /// </summary>
        public static SCardFunctionReturnCodes isSupportedSmartCardReader(IntPtr hContext, string readerName, ref bool supportedReader)
        {
            SCardFunctionReturnCodes retVal = SCardFunctionReturnCodes.SCARD_S_SUCCESS;
            Dictionary<HSSetupDiGetDeviceRegistryPropertyEnum, object> properties = null;
            string deviceDesc = null;
            List<string> hwIDs = null;
            byte[] devInstID = null;
            uint devInstIDSz = 0;
            string devInstIDStr = string.Empty;
            // Collects every matched reason as flags. It stays Supported only if no check matched,
            // and in the catch block it takes precedence over the error code.
            HSUnsupportedReader unsupportedReaderReason = HSUnsupportedReader.Supported;

            try
            {
                // Defaults to true, so the paths that cannot inspect the reader accept it.
                supportedReader = true;

                if (string.IsNullOrEmpty(readerName))
                {
                    retVal = SCardFunctionReturnCodes.SCARD_E_INVALID_PARAMETER;
                    supportedReader = false;
                    // Example: an empty name leaves retVal at SCARD_E_INVALID_PARAMETER. The catch
                    // logs it and keeps that code, because supportedReader is already false.
                    throw new Exception("The supplied Smart Card Reader Name is invalid");
                }

                // Readers whose name matches an entry in the configured denied list are unsupported
                var deniedSmartCardReaders = ConfigReader.Instance.GetString(ConfigurationKeys.DeniedSmartCardReaders);
                if (!string.IsNullOrEmpty(deniedSmartCardReaders))
                {
                    // Matching is a case-insensitive substring test, and empty entries are
                    // dropped. For example, the setting 'Virtual;;Test' gives two patterns, and
                    // the first one rejects 'Virtual Reader 0'.
                    var deniedItems = deniedSmartCardReaders.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    if (deniedItems != null && deniedItems.Count() > 0)
                    {
                        // check reader name first
                        foreach (var denied in deniedItems)
                        {
                            if (readerName.ToUpper().Contains(denied.ToUpper()))
                            {
                                unsupportedReaderReason |= HSUnsupportedReader.ReaderName;
                                supportedReader = false;
                                retVal = SCardFunctionReturnCodes.SCARD_E_READER_UNSUPPORTED;
                                // The throw exits straight to the catch, where the ReaderName flag
                                // makes supportedReader false and keeps
                                // SCARD_E_READER_UNSUPPORTED.
                                throw new Exception(String.Format("Smart Card Reader name is in the denied list - 0x{0:X} - {1}",
                                    retVal, WinScardErrorString(retVal)));
                            }
                        }
                    }
                }

                // When this setting is true the device checks are skipped, and any reader not
                // already denied by name is supported with SCARD_S_SUCCESS.
                if (!ConfigReader.Instance.GetBool(ConfigurationKeys.DisableSmartCardReaderDeviceDescriptionChecks))
                {
                    // Check if the supplied reader name is valid first and in case its MS UICC/hello special readers
                    HSWindowsVersion winVer = new HSWindowsVersion();
                    if (!winVer.IsThisWindows8OrHigher())
                    {
                        supportedReader = true;
                        retVal = SCardFunctionReturnCodes.SCARD_E_UNSUPPORTED_FEATURE;
                        // Caught with SCARD_E_UNSUPPORTED_FEATURE and no reason flags, so the last
                        // branch of the catch returns that code with supportedReader true.
                        throw new Exception("This version of Windows does not support this feature. All readers treated as supported.");
                    }
                    else
                    {
                        // The buffer is 512 zero bytes, and the size is passed in and out. The
                        // code below treats the returned devInstIDSz as including a trailing zero
                        // byte.
                        devInstID = Enumerable.Repeat((byte)0, 512).ToArray();
                        devInstIDSz = 512;
                        // Declared without a CharSet, so readerName is marshalled as ANSI and the
                        // reply is decoded as ASCII below.
                        retVal = SCardGetReaderDeviceInstanceId(hContext, readerName, devInstID, ref devInstIDSz);
                        if (retVal != SCardFunctionReturnCodes.SCARD_S_SUCCESS)
                        {
                            // device instance id not found for supplied reader name just return true
                            supportedReader = true;
                            string message = string.Empty;
                            // Nothing is thrown on this path. The method returns normally with
                            // supportedReader true and a code that says why the reader could not
                            // be inspected.
                            if (retVal == SCardFunctionReturnCodes.SCARD_E_READER_UNAVAILABLE)
                            {
                                message = $"Potential remote environment detected. Passing reader '{readerName}' as supported";
                                retVal = SCardFunctionReturnCodes.SCARD_W_POTENTIAL_REDIRECTION_DETECTED;
                            }
                            else
                            {
                                message = $"SCardGetReaderDeviceInstanceId failed: {WinScardErrorString(retVal)}. Passing reader '{readerName}' as supported";
                                retVal = SCardFunctionReturnCodes.SCARD_E_UNSUPPORTED_FEATURE;
                            }
                            NLog.LogManager.GetCurrentClassLogger()?.Warn(message);
                        }
                        else
                        {
                            // device instance ID found for the supplied reader: Convert to string, remove trailing 0x0 and AND string representation of DeviceID to see if its unsupported
                            devInstIDStr = Encoding.ASCII.GetString(devInstID, 0, (int)devInstIDSz - 1);
                            // The name and ID checks only add flags and do not stop, so one reader
                            // can carry several reasons at once.
                            if (readerName.ToUpper().Contains("MICROSOFT UICC ISO READER") ||
                                readerName.ToUpper().Contains("WINDOWS HELLO FOR BUSINESS"))
                            {
                                unsupportedReaderReason |= HSUnsupportedReader.ReaderName;
                            }
                            if (devInstIDStr.ToUpper().Contains("SWD\\UICCISO"))
                            {
                                unsupportedReaderReason |= HSUnsupportedReader.DeviceInstanceID;
                            }

                            // Get Device properties for the supplied device instance ID
                            if (HSSetupAPI.GetPnPDevicePropertiesByDeviceID(devInstIDStr, out properties) == CommonReturnCode.SUCCESS)
                            {
                                if (properties.ContainsKey(HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_DEVICEDESC))
                                {
                                    deviceDesc = (string)properties[HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_DEVICEDESC];
                                    if (!string.IsNullOrEmpty(deviceDesc))
                                    {
                                        if (deviceDesc.ToUpper().Contains("UICC ISO DEVICE"))
                                        {
                                            unsupportedReaderReason |= HSUnsupportedReader.DeviceDescription;
                                        }
                                    }
                                }

                                if (properties.ContainsKey(HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_HARDWAREID))
                                {
                                    // A value of another type throws here. The catch then decides:
                                    // flags already set win, and otherwise the result is
                                    // SCARD_F_INTERNAL_ERROR with supportedReader false.
                                    hwIDs = (List<string>)properties[HSSetupDiGetDeviceRegistryPropertyEnum.SPDRP_HARDWAREID];
                                    if (hwIDs != null)
                                    {
                                        foreach (var hwid in hwIDs)
                                        {
                                            if (hwid.ToUpper().Contains("ROOT\\UICCISO"))
                                            {
                                                unsupportedReaderReason |= HSUnsupportedReader.HardwareID;
                                            }
                                        }
                                    }
                                }
                            }

                            // Reaching this point without a throw leaves retVal at
                            // SCARD_S_SUCCESS, so callers must read supportedReader to see a
                            // rejection.
                            if (unsupportedReaderReason == HSUnsupportedReader.Supported)
                            {
                                supportedReader = true;
                            }
                            else
                            {
                                supportedReader = false;
                            }
                        }
                    }
                }
                else
                {
                    supportedReader = true;
                }
            }
            catch (Exception e)
            {
                // This is an exact type test. A missing export leaves retVal at its initial
                // SCARD_S_SUCCESS, so this branch must come before the success branch to map that
                // case to SCARD_E_UNSUPPORTED_FEATURE with the reader accepted.
                if (e.GetType() == typeof(EntryPointNotFoundException))
                {
                    retVal = SCardFunctionReturnCodes.SCARD_E_UNSUPPORTED_FEATURE;
                    // SCardGetReaderDeviceInstanceId doesnt exist on some earlier versions of Windows
                    supportedReader = true;
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Error occurred determining if Smart Card Reader is of supported type - " + e.Message);
                }
                else if (unsupportedReaderReason != HSUnsupportedReader.Supported)
                {
                    // reason applied takes precedence
                    supportedReader = false;
                    // Keeps a more specific code already set, such as SCARD_E_READER_UNSUPPORTED
                    // from the denied list, and supplies one when an unexpected exception follows
                    // set flags.
                    if (retVal == SCardFunctionReturnCodes.SCARD_S_SUCCESS)
                    {
                        retVal = SCardFunctionReturnCodes.SCARD_E_READER_UNSUPPORTED;
                    }
                }
                else if (retVal == SCardFunctionReturnCodes.SCARD_S_SUCCESS)
                {
                    supportedReader = false;
                    retVal = SCardFunctionReturnCodes.SCARD_F_INTERNAL_ERROR;
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Error occurred determining if Smart Card Reader is of supported type - " + e.Message);
                }
                else if (retVal != SCardFunctionReturnCodes.SCARD_E_UNSUPPORTED_FEATURE)
                {
                    // Reached when a code other than success or SCARD_E_UNSUPPORTED_FEATURE was
                    // set before the throw, for example SCARD_E_INVALID_PARAMETER. The code is
                    // replaced with SCARD_E_UNEXPECTED only if supportedReader is still true.
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Error occurred determining if Smart Card Reader is of supported type - " + e.Message);
                    if (supportedReader)
                    {
                        retVal = SCardFunctionReturnCodes.SCARD_E_UNEXPECTED;
                    }
                }
                else
                {
                    // expect we are running on < ws2012 and cannot get device instance id so pass as supported
                    supportedReader = true;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Waits up to timeoutMs for WinSCard's service-started event and maps the wait result to
        /// an SCardFunctionReturnCodes value. A zero event handle returns SCARD_E_INVALID_HANDLE
        /// without waiting. Otherwise the event taken by SCardAccessStartedEvent is handed back
        /// with SCardReleaseStartedEvent, whatever the wait result.
        /// </summary>
        public static SCardFunctionReturnCodes WaitForSmartCardService(uint timeoutMs)
        {
            WAITSTATE resp = WAITSTATE.WAIT_OBJECT_0;
            SCardFunctionReturnCodes ret = SCardFunctionReturnCodes.SCARD_S_SUCCESS;
            IntPtr smartCardAccessStartedHandle = IntPtr.Zero;

            // Obtain the event signalled when the Smart Card service has started.
            smartCardAccessStartedHandle = SCardAccessStartedEvent();

            if (smartCardAccessStartedHandle == IntPtr.Zero)
            {
                ret = SCardFunctionReturnCodes.SCARD_E_INVALID_HANDLE;
            }
            else
            {
                // Wait for the service started event to be signalled.
                resp = WaitForSingleObject(smartCardAccessStartedHandle, timeoutMs);
                // An abandoned wait maps to SCARD_E_CANCELLED, a timeout to SCARD_E_TIMEOUT and a
                // failure to SCARD_F_INTERNAL_ERROR. Any other value keeps the initial
                // SCARD_S_SUCCESS.
                if (resp != WAITSTATE.WAIT_OBJECT_0)
                {
                    // waiting failed.  Timeout or abandon
                    if (resp == WAITSTATE.WAIT_ABANDONED)
                    {
                        ret = SCardFunctionReturnCodes.SCARD_E_CANCELLED;
                    }
                    else if (resp == WAITSTATE.WAIT_TIMEOUT)
                    {
                        ret = SCardFunctionReturnCodes.SCARD_E_TIMEOUT;
                    }
                    else if (resp == WAITSTATE.WAIT_FAILED)
                    {
                        ret = SCardFunctionReturnCodes.SCARD_F_INTERNAL_ERROR;
                    }
                }
                else
                {
                    ret = SCardFunctionReturnCodes.SCARD_S_SUCCESS;
                }
                // release event
                SCardReleaseStartedEvent();
            }

            return ret;
        }

        /// <summary>
        /// Return values of WaitForSingleObject as Win32 defines them. The enum is typed as uint so
        /// that WAIT_FAILED fits.
        /// </summary>
        enum WAITSTATE : uint
        {
            WAIT_ABANDONED = 0x00000080,
            WAIT_OBJECT_0 = 0x000000000,
            WAIT_TIMEOUT = 0x00000102,
            WAIT_FAILED = 0xFFFFFFFF,
        }

        /// <summary>
        /// SetLastError lets a caller read the Win32 error with Marshal.GetLastWin32Error after
        /// WAIT_FAILED. The mapping above uses only the return value.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern WAITSTATE WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

        #region API Definitions
        /*
         *****************************************************************************
          API Definitions
         *****************************************************************************
        */

        #region WinScard API

        /*
         *****************************************************************************
         * Established/Release Context APIs
         *****************************************************************************
        */
        [DllImport("WINSCARD.DLL", EntryPoint = "SCardEstablishContext")]
        public static extern SCardFunctionReturnCodes SCardEstablishContext(
           SCardScope dwScope,
           IntPtr pvReserved1,
           IntPtr pvReserved2,
           out IntPtr phContext);

        /// <summary>
        /// Releases a context from SCardEstablishContext. It is used on the shared _contextHandle
        /// before a new context is established.
        /// </summary>
        [DllImport("WINSCARD.DLL", EntryPoint = "SCardReleaseContext")]
        public static extern SCardFunctionReturnCodes SCardReleaseContext(
            IntPtr hContext);

        /*
         *****************************************************************************
         * Connection APIs
         *****************************************************************************
         */
        [DllImport("WINSCARD.DLL", CharSet = CharSet.Auto, EntryPoint = "SCardConnect")]
        public static extern SCardFunctionReturnCodes SCardConnect(
            IntPtr hContext,
            string szReader,
            SCardShareMode dwShareMode,
            uint dwPreferredProtocols,
            out IntPtr phCard,
            out IntPtr pdwActiveProtocol);

        /// <summary>
        /// Renews an existing card handle, possibly with a new share mode or protocol.
        /// dwInitialization is typed as a plain uint rather than SCardDisposition.
        /// </summary>
        [DllImport("WINSCARD.DLL", EntryPoint = "SCardReconnect")]
        public static extern SCardFunctionReturnCodes SCardReconnect(
            IntPtr hCard,
            SCardShareMode dwShareMode,
            uint dwPreferredProtocols,
            uint dwInitialization,
            out IntPtr pdwActiveProtocol);

        /// <summary>
        /// dwDisposition says what happens to the card when the handle is closed; every call in
        /// this class passes SCARD_LEAVE_CARD.
        /// </summary>
        [DllImport("WINSCARD.DLL", EntryPoint = "SCardDisconnect")]
        public static extern SCardFunctionReturnCodes SCardDisconnect(
            IntPtr hCard,
            SCardDisposition dwDisposition);

        /*
         *****************************************************************************
         * Status/Control APIs
         *****************************************************************************
         */

        [DllImport("WINSCARD.DLL", CharSet = CharSet.Auto, EntryPoint = "SCardListReaders")]
        public static extern SCardFunctionReturnCodes SCardListReaders(
            IntPtr hContext,
            string mszGroups,
            ref IntPtr pmszReaders,
            ref uint pcchReaders);

        /// <summary>
        /// Returns a multi-string measured in characters. With pcchGroups set to
        /// SCARD_AUTOALLOCATE, the ref IntPtr receives a WinSCard-allocated buffer that must be
        /// freed with SCardFreeMemory.
        /// </summary>
        [DllImport("WINSCARD.DLL", CharSet = CharSet.Auto, EntryPoint = "SCardListReaderGroups")]
        public static extern SCardFunctionReturnCodes SCardListReaderGroups(
            IntPtr hContext,
            ref IntPtr pmszGroups,
            ref uint pcchGroups);

        /// <summary>
        /// With pcbAtrLen set to SCARD_AUTOALLOCATE, pbAtr as a ref IntPtr receives a
        /// WinSCard-allocated ATR buffer, the same pattern GetAttribArray uses.
        /// </summary>
        [DllImport("WINSCARD.DLL", CharSet = CharSet.Auto, EntryPoint = "SCardStatus")]
        public static extern SCardFunctionReturnCodes SCardStatus(
            IntPtr hCard,
            string szReaderName,
            ref uint pcchReaderLen,
            out uint pdwState,
            out uint pdwProtocol,
            ref IntPtr pbAtr,
            ref uint pcbAtrLen);

        /// <summary>
        /// CharSet.Ansi makes the reader-name strings inside SCARD_READERSTATE ANSI. The array is
        /// marshalled in and out, so the updated event states come back to the caller.
        /// </summary>
        [DllImport("WINSCARD.DLL", CharSet = CharSet.Ansi, EntryPoint = "SCardGetStatusChange")]
        public static extern SCardFunctionReturnCodes SCardGetStatusChange(
            IntPtr hContext,
            uint dwTimeout,
            [In, Out] SCARD_READERSTATE[] rgReaderStates,
            uint cReaders);

        /// <summary>
        /// Ends any SCardGetStatusChange wait that is outstanding on the given context.
        /// </summary>
        [DllImport("WINSCARD.DLL")]
        public static extern SCardFunctionReturnCodes SCardCancel(IntPtr hContext);

        /// <summary>
        /// GetAttribArray calls this with pcbAttrLen set to SCARD_AUTOALLOCATE, which is why pbAttr
        /// is a ref IntPtr rather than a byte array.
        /// </summary>
        [DllImport("WINSCARD.DLL")]
        public static extern SCardFunctionReturnCodes SCardGetAttrib(
            IntPtr hCard,
            uint dwAttrId,
            ref IntPtr pbAttr,
            ref uint pcbAttrLen);

        /// <summary>
        /// WinSCard reads cbAttrLen bytes from pbAttr, so cbAttrLen must not exceed the array's
        /// length.
        /// </summary>
        [DllImport("WINSCARD.DLL")]
        public static extern SCardFunctionReturnCodes SCardSetAttrib(
            IntPtr hCard,
            uint dwAttrId,
            [In] byte[] pbAttr,
            uint cbAttrLen);

        /*
        * SCardControl API
        */
        [DllImport("WINSCARD.DLL")]
        public static extern SCardFunctionReturnCodes SCardControl(
            IntPtr hCard,
            uint dwControlCode,
            [In] byte[] lpInBuffer,
            uint nInBufferSize,
            [In, Out] byte[] lpOutBuffer,
            uint nOutBufferSize,
            out uint lpBytesReturned);

        /*
        * SCardTransmit API
        */
        [DllImport("WINSCARD.DLL")]
        public static extern SCardFunctionReturnCodes SCardTransmit(
            IntPtr hCard,
            ref SCARD_IO_REQUEST pioSendPci,
            [In] byte[] pbSendBuffer,
            uint cbSendLength,
            ref SCARD_IO_REQUEST pioRecvPci,
            [In, Out] byte[] pbRecvBuffer,
            ref uint pcbRecvLength);

        /*
        * Transaction APIs
        */
        [DllImport("WINSCARD.DLL")]
        public static extern SCardFunctionReturnCodes SCardBeginTransaction(
            IntPtr hCard);

        /// <summary>
        /// Pairs with SCardBeginTransaction on the same card handle. The disposition says what to
        /// do with the card when the transaction ends.
        /// </summary>
        [DllImport("WINSCARD.DLL")]
        public static extern SCardFunctionReturnCodes SCardEndTransaction(
            IntPtr hCard,
            SCardDisposition dwDisposition);

        /*
        * Service started event and helper APIs
        */
        [DllImport("WINSCARD.DLL")]
        public static extern void SCardReleaseStartedEvent();

        /// <summary>
        /// Returns the service-started event handle, or IntPtr.Zero. Each non-zero result must be
        /// matched by SCardReleaseStartedEvent, as WaitForSmartCardService does.
        /// </summary>
        [DllImport("WINSCARD.DLL")]
        public static extern IntPtr SCardAccessStartedEvent();

        /// <summary>
        /// Returns success only for a live context. On first use GetSmartCardATR passes IntPtr.Zero
        /// here, so the check fails and SCardEstablishContext runs.
        /// </summary>
        [DllImport("WINSCARD.DLL")]
        public static extern SCardFunctionReturnCodes SCardIsValidContext(IntPtr hContext);

        /// <summary>
        /// Frees memory that WinSCard allocated under SCARD_AUTOALLOCATE for the given context.
        /// </summary>
        [DllImport("WINSCARD.DLL")]
        public static extern SCardFunctionReturnCodes SCardFreeMemory(IntPtr hContext, IntPtr pvMem);

        /// <summary>
        /// With no CharSet given, the reader name is marshalled as ANSI.
        /// </summary>
        [DllImport("WINSCARD.DLL")]
        public static extern SCardFunctionReturnCodes SCardGetDeviceTypeId(IntPtr hContext, string szReader, out UInt32 deviceIDType);

        /// <summary>
        /// response receives an ANSI device instance ID. respSz carries the buffer capacity in and
        /// the written size out; isSupportedSmartCardReader passes 512 as both the buffer length
        /// and the starting size.
        /// </summary>
        [DllImport("WINSCARD.DLL")]
        public static extern SCardFunctionReturnCodes SCardGetReaderDeviceInstanceId(IntPtr hContext, string szReader, byte[] response, ref uint respSz);
        #endregion


        #endregion

    }
}

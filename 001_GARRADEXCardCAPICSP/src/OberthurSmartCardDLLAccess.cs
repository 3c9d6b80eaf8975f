/*
 * Wraps a native smart card library behind the on* hooks of its base class, picking the 32-bit or
 * 64-bit build to match the process bitness. The constructor loads the library and binds each
 * exported function it needs to a delegate field through mapOberthurMethods. Any load or binding
 * failure makes the constructor throw, so a constructed instance has every delegate bound. Each
 * override checks its delegate for null, forwards its arguments to the native function and logs
 * the outcome. It turns exceptions into a fixed error code, false or null. The finalizer frees the
 * module handle, and the _libraryLoaded flag keeps load and unload from acting twice.
 */
using NLog;
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using TaltaRen;



namespace GARRADEX.CardCAPICSP
{
    /// <summary>
    /// The base constructor receives the log path and false before this class loads anything, and
    /// the base class calls into the overrides below.
    /// </summary>
    public class OberthurSmartCardDLLAccess: OberthurSCardDll
    {
        /// <summary>
        /// One delegate per exported native function. Each starts null and is assigned only by
        /// mapOberthurMethods. Every override tests its own delegate for null and returns that
        /// method's error value instead of calling through a null delegate.
        /// </summary>
        private ValidateSmartCardPINPtr _ValidateSmartCardPINDelegate;
        private GetATRMiddlewareDetectionPtr _GetATRMiddlewareDetectionDelegate;
        private sCardGetSerialNumberPtr _sCardGetSerialNumberDelegate;
        private GetEnrollmentModePtr _GetEnrollmentModeDelegate;
        private SwitchEnrollmentModePtr _SwitchEnrollmentModeDelegate;
        private SetATRMiddlewareDetectionPtr _SetATRMiddlewareDetectionDelegate;
        private OTMiddlewareDetectionPtr _OTMiddlewareDetectionDelegate;
        private OTJSONMiddlewareDetectionPtr _OTJSONMiddlewareDetectionDelegate;
        private GetSCardATRPtr _GetSCardATRDelegate;
        private EnumerateKeyContainersPtr _EnumerateKeyContainersDelegate;
        private DeleteByContainerPtr _DeleteByContainerDelegate;
        private DeleteAllPtr _DeleteAllDelegate;
        private GetCertificateByContainerPtr _GetCertificateByContainerDelegate;
        private CreateKeyPairPtr _CreateKeyPairDelegate;
        private sCardImportCertificatePtr _sCardImportCertificateDelegate;
        private OTCheckCardContentAndCacheClearPtr _OTCheckCardContentAndCacheClearDelegate;
        private OTCheckCardContentValidityPtr _OTCheckCardContentValidityDelegate;

        /// <summary>
        /// Candidate file names for the native library. loadOberthurDLL copies one of them into
        /// _activeDllName, which later log messages reuse to name the library that failed.
        /// </summary>
        private string _dllName64Bit;
        private string _dllName32Bit;
        private string _activeDllName;

        /// <summary>
        /// Module handle from Utilities.loadLibrary, later handed back to Utilities.freeLibrary.
        /// _libraryLoaded records whether this handle is live, and both load and unload test the
        /// flag rather than the handle.
        /// </summary>
        private IntPtr _hModule;
        private bool _libraryLoaded;

        public OberthurSmartCardDLLAccess(string logFilePathLocal): base(logFilePathLocal, false) 
        {
            _hModule = IntPtr.Zero;

            _dllName32Bit = "otsmartcardaccess32.dll";
            _dllName64Bit = "otsmartcardaccess64.dll";

            // Every delegate is marked unbound until mapping succeeds, so a failed mapping leaves
            // the remaining ones null.
            _ValidateSmartCardPINDelegate = null;
            _GetATRMiddlewareDetectionDelegate = null;
            _sCardGetSerialNumberDelegate = null;
            _GetEnrollmentModeDelegate = null;
            _SwitchEnrollmentModeDelegate = null;
            _SetATRMiddlewareDetectionDelegate = null;
            _OTMiddlewareDetectionDelegate = null;
            _OTJSONMiddlewareDetectionDelegate = null;
            _GetSCardATRDelegate = null;
            _EnumerateKeyContainersDelegate = null;
            _DeleteByContainerDelegate = null;
            _DeleteAllDelegate = null;
            _GetCertificateByContainerDelegate = null;
            _CreateKeyPairDelegate = null;
            _sCardImportCertificateDelegate = null;
            _OTCheckCardContentValidityDelegate = null;
            _OTCheckCardContentAndCacheClearDelegate = null;

            // A nonzero result here is either 2, a load exception, or 1, a failed function
            // binding, and either one aborts construction. The already-loaded case, which also
            // returns 1, cannot occur because _libraryLoaded starts false on a new instance.
            int ret = loadOberthurDLL();

            if (ret != 0)
            {
                throw new Exception("Failed to load the Oberthur DLL into the process.");
            }
        }

        /// <summary>
        /// Runs when the garbage collector finalizes the instance. If nothing is loaded,
        /// unloadOberthurDLL only returns 1 without touching the handle.
        /// </summary>
        ~OberthurSmartCardDLLAccess()
        {
            unloadOberthurDLL();
        }

        /// <summary>
        /// Returns 0 when the library loads and all functions bind. It returns 1 when the library
        /// was already loaded or when a binding failed, and 2 when an exception was thrown. A
        /// second call on a loaded instance leaves the handle and delegates as they were.
        /// </summary>
        protected int loadOberthurDLL()
        {
            int retVal = 0;
            try
            {
                if (!_libraryLoaded)
                {
                    // A process can only load native code of its own bitness. A 64-bit process
                    // therefore gets otsmartcardaccess64.dll and a 32-bit one gets
                    // otsmartcardaccess32.dll.
                    if (Utilities.Is64BitProcess)
                    {
                        _activeDllName = _dllName64Bit;
                    }
                    else
                    {
                        _activeDllName = _dllName32Bit;
                    }

                    _hModule = Utilities.loadLibrary(_activeDllName);

                    // A zero handle means the load failed. Throwing here reaches the catch with
                    // _libraryLoaded still false, so no unload is attempted and the result is 2.
                    if (_hModule == IntPtr.Zero)
                    {
                        throw new Exception($"Failed to load library '{_activeDllName}'");
                    }
                    // The flag is set before binding so that an exception from this point on is
                    // seen by the catch block, which then frees the module.
                    _libraryLoaded = true;
                    ///Map up all of the functions to delegates.
                    retVal = mapOberthurMethods(_hModule);
                }
                else
                {
                    ///We already loaded the Library, so this is not an error condition.
                    retVal = 1;
                }
            }
            catch (Exception e)
            {
                // 2 marks an exception. The module is freed only if the flag shows it was actually
                // loaded.
                retVal = 2;

                if (_libraryLoaded)
                {
                    unloadOberthurDLL();
                }

                LogManager.GetCurrentClassLogger()?.Error("Exception Occurred - " + e.Message);
            }

            return retVal;

        }

        /// <summary>
        /// Returns 0 after a successful free, or the freeLibrary code cast to int when it reports
        /// something other than SUCCESS. It returns 1 when nothing was loaded and 2 on an
        /// exception.
        /// </summary>
        protected int unloadOberthurDLL()
        {
            int retVal = 0;

            try
            {
                if (_libraryLoaded)
                {
                    CommonReturnCode c = Utilities.freeLibrary(_hModule);

                    if (c != CommonReturnCode.SUCCESS)
                    {
                        retVal = (int)c;
                    }

                    // Handle and flag are cleared even when freeLibrary reports a failure code. A
                    // later loadOberthurDLL call then loads the library afresh instead of
                    // returning 1.
                    _hModule = IntPtr.Zero;
                    _libraryLoaded = false;
                }
                else
                {
                    ///We can't release a library we never loaded therefore that isn't an error condition.
                    retVal = 1;
                }
            }
            catch (Exception e)
            {
                retVal = 2;
                LogManager.GetCurrentClassLogger()?.Error("Exception Occurred - " + e.Message);
            }

            return retVal;

        }

        /// <summary>
        /// Binds each named export of the module to its delegate field, one after another, and
        /// stops at the first failure. That failure is thrown, caught, logged and turned into the
        /// result 1. Delegates bound earlier keep their values and later ones stay null. The result
        /// is 0 only when all seventeen exports bind.
        /// </summary>
        protected int mapOberthurMethods(IntPtr hModule)
        {
            int retVal = 0;

            try
            {
                // Each step passes the delegate field by ref so the helper can store the bound
                // delegate straight into it. The string names the export to look up in the module.
                CommonReturnCode c = Utilities.mapDLLFuncPtrToDelegate<ValidateSmartCardPINPtr>(hModule, "ValidateSmartCardPIN", ref _ValidateSmartCardPINDelegate);

                if (c != CommonReturnCode.SUCCESS)
                {
                    throw new Exception("Could not successfully map the 'ValidateSmartCardPIN' method.");
                }

                c = Utilities.mapDLLFuncPtrToDelegate<GetATRMiddlewareDetectionPtr>(hModule, "GetATRMiddlewareDetection", ref _GetATRMiddlewareDetectionDelegate);

                if (c != CommonReturnCode.SUCCESS)
                {
                    throw new Exception("Could not successfully map the 'GetATRMiddlewareDetection' method.");
                }

                c = Utilities.mapDLLFuncPtrToDelegate<sCardGetSerialNumberPtr>(hModule, "sCardGetSerialNumber", ref _sCardGetSerialNumberDelegate);

                if (c != CommonReturnCode.SUCCESS)
                {
                    throw new Exception("Could not successfully map the 'sCardGetSerialNumber' method.");
                }

                c = Utilities.mapDLLFuncPtrToDelegate<GetEnrollmentModePtr>(hModule, "GetEnrollmentMode", ref _GetEnrollmentModeDelegate);

                if (c != CommonReturnCode.SUCCESS)
                {
                    throw new Exception("Could not successfully map the 'GetEnrollmentMode' method.");
                }

                c = Utilities.mapDLLFuncPtrToDelegate<SwitchEnrollmentModePtr>(hModule, "SwitchEnrollmentMode", ref _SwitchEnrollmentModeDelegate);

                if (c != CommonReturnCode.SUCCESS)
                {
                    throw new Exception("Could not successfully map the 'SwitchEnrollmentMode' method.");
                }

                c = Utilities.mapDLLFuncPtrToDelegate<SetATRMiddlewareDetectionPtr>(hModule, "SetATRMiddlewareDetection", ref _SetATRMiddlewareDetectionDelegate);

                if (c != CommonReturnCode.SUCCESS)
                {
                    throw new Exception("Could not successfully map the 'SetATRMiddlewareDetection' method.");
                }


                c = Utilities.mapDLLFuncPtrToDelegate<OTMiddlewareDetectionPtr>(hModule, "OTMiddlewareDetection", ref _OTMiddlewareDetectionDelegate);

                if (c != CommonReturnCode.SUCCESS)
                {
                    throw new Exception("Could not successfully map the 'OTMiddlewareDetection' method.");
                }

                c = Utilities.mapDLLFuncPtrToDelegate<OTJSONMiddlewareDetectionPtr>(hModule, "OTJSONMiddlewareDetection", ref _OTJSONMiddlewareDetectionDelegate);

                if (c != CommonReturnCode.SUCCESS)
                {
                    throw new Exception("Could not successfully map the 'OTJSONMiddlewareDetection' method.");
                }

                c = Utilities.mapDLLFuncPtrToDelegate<GetSCardATRPtr>(hModule, "GetSCardATR", ref _GetSCardATRDelegate);

                if (c != CommonReturnCode.SUCCESS)
                {
                    throw new Exception("Could not successfully map the 'GetSCardATR' method.");
                }

                c = Utilities.mapDLLFuncPtrToDelegate<EnumerateKeyContainersPtr>(hModule, "EnumerateKeyContainers", ref _EnumerateKeyContainersDelegate);

                if (c != CommonReturnCode.SUCCESS)
                {
                    throw new Exception("Could not successfully map the 'EnumerateKeyContainers' method.");
                }

                c = Utilities.mapDLLFuncPtrToDelegate<DeleteByContainerPtr>(hModule, "DeleteByContainer", ref _DeleteByContainerDelegate);

                if (c != CommonReturnCode.SUCCESS)
                {
                    throw new Exception("Could not successfully map the 'DeleteByContainer' method.");
                }

                c = Utilities.mapDLLFuncPtrToDelegate<DeleteAllPtr>(hModule, "DeleteAll", ref _DeleteAllDelegate);

                if (c != CommonReturnCode.SUCCESS)
                {
                    throw new Exception("Could not successfully map the 'DeleteAll' method.");
                }

                c = Utilities.mapDLLFuncPtrToDelegate<GetCertificateByContainerPtr>(hModule, "GetCertificateByContainer", ref _GetCertificateByContainerDelegate);

                if (c != CommonReturnCode.SUCCESS)
                {
                    throw new Exception("Could not successfully map the 'GetCertificateByContainer' method.");
                }

                c = Utilities.mapDLLFuncPtrToDelegate<CreateKeyPairPtr>(hModule, "CreateKeyPair", ref _CreateKeyPairDelegate);

                if (c != CommonReturnCode.SUCCESS)
                {
                    throw new Exception("Could not successfully map the 'CreateKeyPair' method.");
                }

                c = Utilities.mapDLLFuncPtrToDelegate<sCardImportCertificatePtr>(hModule, "sCardImportCertificate", ref _sCardImportCertificateDelegate);

                if (c != CommonReturnCode.SUCCESS)
                {
                    throw new Exception("Could not successfully map the 'sCardImportCertificate' method.");
                }

                c = Utilities.mapDLLFuncPtrToDelegate<OTCheckCardContentValidityPtr>(hModule, "OTCheckCardContentValidity", ref _OTCheckCardContentValidityDelegate);

                if (c != CommonReturnCode.SUCCESS)
                {
                    throw new Exception("Could not successfully map the 'OTCheckCardContentValidity' method.");
                }

                c = Utilities.mapDLLFuncPtrToDelegate<OTCheckCardContentAndCacheClearPtr>(hModule, "OTCheckCardContentAndCacheClear", ref _OTCheckCardContentAndCacheClearDelegate);

                if (c != CommonReturnCode.SUCCESS)
                {
                    throw new Exception("Could not successfully map the 'OTCheckCardContentAndCacheClear' method.");
                }
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger()?.Error("Exception Occurred - " + e.Message);
                retVal = 1;

            }

            return retVal;
        }

        /// <summary>
        /// Queries the remaining PIN attempts through the shared ValidateSmartCardPIN export, with
        /// option 1 and no PIN. The native side writes the count into retryCount. Results: 0
        /// success, negative a failure the DLL logged itself, positive a failure code, and -99 when
        /// the delegate is missing or a call throws.
        /// </summary>
        protected override int onGetSCardRetryCount(string readerName, ref int retryCount, string logFilePath = null)
        {
            int retVal = 0;
            try
            {
                if (_ValidateSmartCardPINDelegate == null)
                {
                    throw new Exception("ValidateSmartCardPINDelegate is NULL.");
                }

                retVal = _ValidateSmartCardPINDelegate(readerName, 1u, null, ref retryCount, logFilePath);

                if (retVal == 0)
                {
                    LogManager.GetCurrentClassLogger()?.Info($"Successfully retrieved PIN Retry Count = {retryCount}");
                }
                else if (retVal < 0)
                {
                    ///The DLL logged the error.
                    LogManager.GetCurrentClassLogger()?.Error("Error obtaining Smart Card PIN Retry Count. DLL logs may contain more information.");
                }
                else if (retVal > 0)
                {
                    LogManager.GetCurrentClassLogger()?.Error($"Failed to obtain Smart Card PIN Retry Count. Error Code - {retVal}");
                }
            }
            catch (Exception e)
            {
                retVal = -99;
                LogManager.GetCurrentClassLogger()?.Error("Exception Occurred - " + e.Message);
            }

            return retVal;
        }

        protected override int onValidateSCardPIN(string readerName, string pinNumber, ref int retryCount, string logFilePath = null)
        {
            int retVal = 0;
            try
            {
                if (_ValidateSmartCardPINDelegate == null)
                {
                    throw new Exception("ValidateSmartCardPINDelegate is NULL.");
                }

                // Preset to -1 so that, if the native call does not write a count, the caller sees
                // -1 rather than the value it passed in.
                retryCount = -1;
                // Option 2 with the PIN performs the check, using the same 0, negative and
                // positive convention as the retry query. A positive result is logged together
                // with whatever retry count came back.
                retVal = _ValidateSmartCardPINDelegate(readerName, 2u, pinNumber, ref retryCount, logFilePath);

                if (retVal == 0)
                {
                    LogManager.GetCurrentClassLogger()?.Info($"Successfully validated Smart Card PIN. Retry Count = {retryCount}");
                }
                else if (retVal < 0)
                {
                    ///The DLL logged the error.
                    LogManager.GetCurrentClassLogger()?.Error("Error validating the Smart Card PIN. DLL logs may contain more information.");
                }
                else if (retVal > 0)
                {
                    LogManager.GetCurrentClassLogger()?.Error($"Failed to validate Smart Card PIN Retry Count = {retryCount}");
                }
            }
            catch (Exception e)
            {
                retVal = -99;
                LogManager.GetCurrentClassLogger()?.Error("Exception Occurred - " + e.Message);
            }

            return retVal;
        }

        /// <summary>
        /// The caller's array must already exist with room for the reply. A byte[] is blittable, so
        /// it is pinned for the call and native writes land directly in it. respSz goes by
        /// reference so the native side can update it. False covers a native failure, a missing
        /// delegate and an exception alike.
        /// </summary>
        protected override bool onGetSeries8ATRMiddlewareDetection(ref byte[] response, ref uint respSz, string logFilePath)
        {
            bool retVal = false;
            try
            {
                if (_GetATRMiddlewareDetectionDelegate == null)
                {
                    throw new Exception("GetATRMiddlewareDetectionDelegate is NULL.");
                }

                retVal = _GetATRMiddlewareDetectionDelegate(response, ref respSz, logFilePath);

                if (!retVal)
                {
                    ///The DLL logs error.
                    LogManager.GetCurrentClassLogger()?.Error("Failed to invoke GetATRMiddlewareDetection from " + _activeDllName + ".");
                }
            }
            catch (Exception e)
            {
                retVal = false;
                LogManager.GetCurrentClassLogger()?.Error("Exception Occurred - " + e.Message);
            }

            return retVal;
        }

        /// <summary>
        /// serialNo is cleared first, so it is IntPtr.Zero whenever 2 is returned for a missing
        /// delegate or an exception.
        /// </summary>
        protected override int onGetSCardSerialNumber(string readerName, ref IntPtr serialNo, string logFilePath)
        {
            int retVal;

            serialNo = IntPtr.Zero;

            try
            {
                if (_sCardGetSerialNumberDelegate == null)
                {
                    throw new Exception("sCardGetSerialNumberDelegate is NULL.");
                }

                serialNo = _sCardGetSerialNumberDelegate(readerName, logFilePath);

                // 0 is returned as soon as the native call completes, even if the pointer it
                // returned is IntPtr.Zero, so callers must test serialNo themselves.
                retVal = 0;
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger()?.Error("Exception Occurred - " + e.Message);
                retVal = 2;
            }


            return retVal;
        }

        /// <summary>
        /// Turns the native int result into a bool: true only for 0. Any nonzero native code and
        /// the exception value 2 both become false. The response array is filled in place, the same
        /// way as in onGetSeries8ATRMiddlewareDetection.
        /// </summary>
        protected override bool onGetEnrollmentMode(ref byte[] response, ref uint respSz, string logFilePath)
        {
            int retVal = 0;

            try
            {
                if (_GetEnrollmentModeDelegate == null)
                {
                    throw new Exception("GetEnrollmentModeDelegate is NULL.");
                }

                retVal = _GetEnrollmentModeDelegate(response, ref respSz, logFilePath);

                if (retVal != 0)
                {
                    ///The DLL logs error.
                    LogManager.GetCurrentClassLogger()?.Error("Failed to invoke GetATRMiddlewareDetection from " + _activeDllName + ".");
                }
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger()?.Error("Exception Occurred - " + e.Message);
                retVal = 2;
            }

            return retVal == 0;
        }

        /// <summary>
        /// Forwards the mode string as an ANSI string and returns the native bool unchanged. A
        /// missing delegate or any exception gives false.
        /// </summary>
        protected override bool onSwitchEnrollmentMode(string enrollmentMode, string logFilePath)
        {
            bool retVal = false;

            try
            {
                if (_SwitchEnrollmentModeDelegate == null)
                {
                    throw new Exception("SwitchEnrollmentModeDelegate is NULL");
                }

                retVal = _SwitchEnrollmentModeDelegate(enrollmentMode, logFilePath);
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger()?.Error("Exception Occurred - " + e.Message);
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Same shape as onSwitchEnrollmentMode, but it forwards the ATR mode string. False covers
        /// both a native failure and an exception.
        /// </summary>
        protected override bool onSetATRMiddlewareDetection(string ATRMode, string logFilePath)
        {
            bool retVal = false;

            try
            {
                if (_SetATRMiddlewareDetectionDelegate == null)
                {
                    throw new Exception("SetATRMiddlewareDetectionDelegate is NULL");
                }

                retVal = _SetATRMiddlewareDetectionDelegate(ATRMode, logFilePath);
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger()?.Error("Exception Occurred - " + e.Message);
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// The enum value is cast to uint because the native export takes the option as an unsigned
        /// integer. The native int result is returned as is, and -99 marks an exception.
        /// </summary>
        protected override int onOTMiddlewareDetection(OTMiddlewareDetection MWOption, string logFilePath)
        {
            int retVal = 0;

            try
            {
                if (_OTMiddlewareDetectionDelegate == null)
                {
                    throw new Exception("OTMiddlewareDetectionDelegate is NULL");
                }

                retVal = _OTMiddlewareDetectionDelegate((uint)MWOption, logFilePath);
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger()?.Error("Exception Occurred - " + e.Message);
                retVal = -99;
            }

            return retVal;
        }

        /// <summary>
        /// Uses a fixed 512-byte buffer whose size goes in by reference. The native side can
        /// rewrite that size, and the rewritten value decides how much is decoded.
        /// </summary>
        protected override string onJSONOTMiddlewareDetection(string logFilePath)
        {
            byte[] respVal = new byte[512];
            int respValSz = 512;

            string jsonResponse = null;

            try
            {
                if (_OTJSONMiddlewareDetectionDelegate == null)
                {
                    throw new Exception("OTJSONMiddlewareDetectionDelegate is NULL.");
                }

                _OTJSONMiddlewareDetectionDelegate(respVal, ref respValSz);

                // Decodes exactly respValSz bytes as ASCII. For example, a size of 40 gives a
                // 40-character string from bytes 0 to 39. A size above 512 makes GetString throw,
                // and the catch turns that into a null result, as it does for a missing delegate.
                jsonResponse = Encoding.ASCII.GetString(respVal, 0, respValSz);
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger()?.Error("Exception Occurred - " + e.Message);
                jsonResponse = null;
            }

            return jsonResponse;
        }

        /// <summary>
        /// The 512-byte buffer is pinned for the call, and its size goes by reference. A nonzero
        /// native code is returned unchanged, and 2 marks an exception.
        /// </summary>
        protected override int onGetSCardATR(string readerName, ref string ATRValue, string logFilePath = null)
        {
            byte[] atrResponse = new byte[512];
            int atrResponseSz = 512;
            int retVal = 0;

            try
            {
                if (_GetSCardATRDelegate == null)
                {
                    throw new Exception("GetSCardATR is NULL");
                }

                retVal = _GetSCardATRDelegate(readerName, atrResponse, ref atrResponseSz, logFilePath);

                if (retVal == 0)
                {
                    // ATRValue is assigned only on a native 0, so on any other result the caller's
                    // string is left as it was. The returned size decides how many bytes form the
                    // ASCII string.
                    ATRValue = Encoding.ASCII.GetString(atrResponse, 0, atrResponseSz);
                }
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger()?.Error("Exception Occurred - " + e.Message);
                retVal = 2;
            }

            return retVal;
        }

        /// <summary>
        /// Fills the caller-supplied response array in place and passes the native code through. 2
        /// is substituted for a missing delegate or an exception.
        /// </summary>
        protected override int onEnumerateKeyContainers(string readerName, ref byte[] response, ref uint respSz, string logFilePath)
        {
            int retVal = 0;

            try
            {
                if (_EnumerateKeyContainersDelegate == null)
                {
                    throw new Exception("EnumerateKeyContainersDelegate is NULL");
                }

                retVal = _EnumerateKeyContainersDelegate(readerName, response, ref respSz, logFilePath);
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger()?.Error("Exception Occurred - " + e.Message);
                retVal = 2;
            }

            return retVal;
        }

        /// <summary>
        /// Forwards the PIN and the container name and passes the native int through. 2 is
        /// substituted on an exception.
        /// </summary>
        protected override int onDeleteKeyContainer(string readerName, string pinCode, string containerName, string logFilePath)
        {
            int retVal = 0;

            try
            {
                if (_DeleteByContainerDelegate == null)
                {
                    throw new Exception("DeleteByContainerDelegate is NULL");
                }

                retVal = _DeleteByContainerDelegate(readerName, pinCode, containerName, logFilePath);
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger()?.Error("Exception Occurred - " + e.Message);
                retVal = 2;
            }

            return retVal;
        }

        protected override int onDeleteAllContainersOnApplet(string readerName, string pinCode, string logFilePath)
        {
            int retVal = 0;

            try
            {
                if (_DeleteAllDelegate == null)
                {
                    throw new Exception("DeleteAllDelegate is NULL.");
                }

                // The native bool is mapped to the int convention of the other container methods:
                // true becomes 0 and false becomes 1. 2 still means a missing delegate or an
                // exception.
                retVal = _DeleteAllDelegate(readerName, pinCode, logFilePath) ? 0 : 1;

            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger()?.Error("Exception Occurred - " + e.Message);
                retVal = 2;
            }


            return retVal;
        }

        /// <summary>
        /// Both output arrays are filled in place and their sizes go by reference, so the caller
        /// allocates the certificate and subject buffers beforehand. The native int result comes
        /// back unchanged, with 2 for exceptions.
        /// </summary>
        protected override int onGetCertificateByContainer(string readerName, string keyContainer, string pinCode, ref byte[] rawCertificate, ref uint rawCertificateSize, ref byte[] rawSubject, ref uint rawSubjectSize, string logFilePath = null)
        {
            int retVal = 0;

            try
            {
                if (_GetCertificateByContainerDelegate == null)
                {
                    throw new Exception("GetCertificateByContainerDelegate is NULL");
                }

                retVal = _GetCertificateByContainerDelegate(readerName, keyContainer, pinCode, rawCertificate, ref rawCertificateSize, rawSubject, ref rawSubjectSize, logFilePath);
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger()?.Error("Exception Occurred - " + e.Message);
                retVal = 2;
            }

            return retVal;
        }

        /// <summary>
        /// certRequest and certRequestSize are reset first, so every failure leaves them null and
        /// 0. Results: 0 success, 1 when the native call returns a null pointer, 2 when it returns
        /// an empty string, and 3 on an exception or missing delegate.
        /// </summary>
        protected override int onCreateKeyPair(string readerName, string keyContainer, string pinCode, string keySize, string CDN,  string certType, ref byte[] certRequest, ref uint certRequestSize, string logFilePath = null)
        {
            int retVal = 0;

            IntPtr ptr = IntPtr.Zero;

            certRequest = null;
            certRequestSize = 0;

            try
            {
                if (_CreateKeyPairDelegate == null)
                {
                    throw new Exception("CreateKeyPairDelegate is NULL");
                }

                // The arguments are reordered to match the native signature, which takes the CDN
                // second and the PIN fifth. All of them are strings, so a swapped order would
                // still compile but send the wrong values.
                ptr = _CreateKeyPairDelegate(readerName, CDN, keyContainer, keySize, pinCode, certType, logFilePath);

                if (ptr != IntPtr.Zero)
                {
                    // The native result is read as a NUL-terminated ANSI string, which gives both
                    // an emptiness test and a length.
                    string str = Marshal.PtrToStringAnsi(ptr);

                    if (string.IsNullOrEmpty(str))
                    {
                        retVal = 2;
                        ///The DLL logged the issue.
                        LogManager.GetCurrentClassLogger()?.Error($"Failed during pinvoke invocation of CreateKeyPair result code ({retVal}). The log file may contain further details.");

                    }
                    else
                    {
                        // With a single-byte code page, str.Length is the byte count up to the
                        // terminator, so copying that many raw bytes gives the request without its
                        // trailing NUL. For example, a 1000-character request yields a 1000-byte
                        // array and a certRequestSize of 1000.
                        certRequest = new byte[str.Length];
                        Marshal.Copy(ptr, certRequest, 0, str.Length);

                        certRequestSize = (uint)certRequest.Length;
                    }
                }
                else
                {
                    retVal = 1;
                    ///The DLL logged the issue.
                    LogManager.GetCurrentClassLogger()?.Error($"Failed during pinvoke invocation of CreateKeyPair result code ({retVal}). The log file may contain further details.");
                }
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger()?.Error("Exception Occurred - " + e.Message);
                retVal = 3;
            }

            return retVal;
        }

        /// <summary>
        /// The whole certificateData array is decoded as ASCII and passed as one string. Results: 0
        /// when the native call reports true, 1 when it reports false, and 2 on an exception or
        /// missing delegate.
        /// </summary>
        protected override int onImportCertificate(string readerName, string KeyContainer, string pinCode, string certificateName, byte[] certificateData, uint certificateDataSize, string certType, string logFilePath = null)
        {
            int retVal = 0;

            try
            {
                if (_sCardImportCertificateDelegate == null)
                {
                    throw new Exception("sCardImportCertificateDelegate is NULL");
                }

                // The native signature takes logFilePath before certType, the reverse of this
                // method's parameter order, and the call follows the native order.
                if(!_sCardImportCertificateDelegate(readerName, certificateName, Encoding.ASCII.GetString(certificateData), KeyContainer, pinCode, logFilePath, certType))
                {
                    retVal = 1;
                    ///The DLL logged the issue.
                    LogManager.GetCurrentClassLogger()?.Error($"Failed during pinvoke invocation of ImportCertificate. The log file may contain further details.");
                }
                else
                {
                    retVal = 0;
                }
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger()?.Error("Exception Occurred - " + e.Message);
                retVal = 2;
            }

            return retVal;
        }

        /// <summary>
        /// Negative native results are logged as failures and returned, while zero and positive
        /// values pass through without logging. A missing delegate or an exception gives -1, which
        /// falls in that same negative range.
        /// </summary>
        protected override int onOTCheckCardContentValidity(string readerName, string logFilePath)
        {
            int retVal = 0;

            try
            {
                if (_OTCheckCardContentValidityDelegate == null)
                {
                    throw new Exception("OTCheckCardContentValidityDelegate is NULL");
                }

                retVal = _OTCheckCardContentValidityDelegate(readerName, logFilePath);

                if (retVal < 0)
                {
                    ///The DLL logged the error.
                    LogManager.GetCurrentClassLogger()?.Error($"Failed during pinvoke invocation of OTCheckCardContentValidity. The log file may contain further details.");
                }
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger()?.Error("Exception Occurred - " + e.Message);
                retVal = -1;
            }

            return retVal;
        }

        /// <summary>
        /// Same convention as onOTCheckCardContentValidity, with the PIN forwarded as well.
        /// </summary>
        protected override int onOTCheckCardContentAndCacheClear(string readerName, string pin, string logFilePath)
        {
            int retVal = 0;

            try
            {
                if (_OTCheckCardContentAndCacheClearDelegate == null)
                {
                    throw new Exception("OTCheckCardContentAndCacheClearDelegate is NULL");
                }

                retVal = _OTCheckCardContentAndCacheClearDelegate(readerName, pin, logFilePath);

                if (retVal < 0)
                {
                    ///The DLL logged the error.
                    LogManager.GetCurrentClassLogger()?.Error($"Failed during pinvoke invocation of OTCheckCardContentAndCacheClear. The log file may contain further details.");
                }
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger()?.Error("Exception Occurred - " + e.Message);
                retVal = -1;
            }

            return retVal;
        }


        /// <summary>
        /// Every delegate here uses the C calling convention and ANSI strings, so each string
        /// argument reaches the native side as a NUL-terminated single-byte char pointer. Each
        /// signature must match its export exactly, because the runtime cannot check it. This one
        /// returns a raw pointer to the request text.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        protected internal delegate IntPtr CreateKeyPairPtr(string readerName, string CDN, string keyContainerName, string keySize, string pinCode, string certType, string logFilePath);

        /// <summary>
        /// A bool return on a delegate marshals by default as a 4-byte Win32 BOOL, where any
        /// nonzero value reads as true. The same holds for the other bool-returning delegates.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        protected internal delegate bool DeleteAllPtr(string readerName, string pinCode, string logFilePath);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        protected internal delegate int DeleteByContainerPtr(string readerName, string pinCode, string containerName, string logFilePath);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        protected internal delegate int EnumerateKeyContainersPtr(string readerName, byte[] response, ref uint respSz, string logFilePath);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        protected internal delegate bool GetATRMiddlewareDetectionPtr(byte[] respVal, ref uint respValSz, string logFilePath);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        protected internal delegate int GetCertificateByContainerPtr(string readerName, string containerName, string pinCode, byte[] certBuffer, ref uint certBufferSz, byte[] subjectBuffer, ref uint subjectBufferSz, string logFilePath);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        protected internal delegate int GetEnrollmentModePtr(byte[] response, ref uint respSz, string logFilePath);

        /// <summary>
        /// Unlike most buffer exports, which take a uint size, this one takes its size as an int by
        /// reference.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        protected internal delegate int GetSCardATRPtr(string readerName, byte[] ATRValue, ref int ATRValueSz, string logFilePath);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        protected internal delegate int OTCheckCardContentAndCacheClearPtr(string readerName, string pin, string logFilePath);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        protected internal delegate int OTCheckCardContentValidityPtr(string readerName, string logFilePath);

        /// <summary>
        /// The only export here that takes no log path.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        protected internal delegate int OTJSONMiddlewareDetectionPtr(byte[] JSONValue, ref int JSONValueSz);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        protected internal delegate int OTMiddlewareDetectionPtr(uint MWOptions, string logFilePath);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        protected internal delegate bool SetATRMiddlewareDetectionPtr(string ATRMode, string logFileName);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        protected internal delegate bool SwitchEnrollmentModePtr(string enrollmentMode, string logFileName);

        /// <summary>
        /// One export serves both the retry-count query (option 1, null PIN) and PIN validation
        /// (option 2, PIN given). retries is passed by reference so the native side can write back
        /// a count.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        protected internal delegate int ValidateSmartCardPINPtr(string readerName, uint options, string pinNumber, ref int retries, string logFilePath);

        /// <summary>
        /// The returned pointer goes to the caller as is. This class neither reads nor frees it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        protected internal delegate IntPtr sCardGetSerialNumberPtr(string readerName, string logFilePath);

        /// <summary>
        /// certType comes last, after logFilePath, so onImportCertificate must keep this order when
        /// it calls.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        protected internal delegate bool sCardImportCertificatePtr(string readerName, string certName, string certData, string keyContainerName, string pinCode, string logFilePath, string certType);


    }

}

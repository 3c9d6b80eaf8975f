using ICSP;
using System;
using System.Collections.Generic;

namespace GARRADEX.CardCAPICSP
{
    /// <summary>
    ///  Base Class for the .NET SCard CSP DLL Interaction Using P/Invoke C/C++.
    /// </summary>
    public abstract class OberthurSCardDll : SCardCppDll
    {
        // Application Logging Flag.
        private readonly bool _infoLogging;

        // Smart Card Thread Guards (Protect the Card Object Options Thread Resource).
        protected readonly object cardOptsGuard = new object();

        /// <summary>
        ///  Constructor
        /// </summary>
        /// <param name="logFilePathLocal">Optional (non-local) location for the DLL Log File.</param>
        /// <param name="infoLogging">Optional Parameter indicating whether to log output informative messages.</param>
        protected OberthurSCardDll(string logFilePathLocal, bool infoLogging = false) 
            : base (logFilePathLocal)
        {
            // Set the DLL log file.
            LogFilePathLocal = logFilePathLocal;

            // Set the logging flag.
            _infoLogging = infoLogging;

            // Add supported applets.
            AddApplet(new HSCompatibilityAppletDetails());
            AddApplet(new HSOberthurAgileAppletDetails());
        }

        /// <summary>
        ///  Virtual: On Oberthur ATR Middleware Detection.
        /// </summary>
        /// <param name="MWOption">Oberthur Middleware Detection options.</param>
        /// <param name="logFilePath">Log file path (if required).</param>
        /// <returns>
        /// 0 (success)
        /// 1 (DLL Logging Access Fail)
        /// 2 (Client string parameter access fail)
        /// 3 (Failed to allocate required Middleware detection option resource)
        /// 4 (Invalid Enrollment Mode)
        /// 5 (Failed to allocate required return buffer)
        /// 6 (Failed to get DataMember information from .NET Enrollment Mode string response)
        /// 7 (Success, but the System Default Enrollment Mode is returned).
        /// </returns>
        protected abstract int onOTMiddlewareDetection(OTMiddlewareDetection MWOption, string logFilePath);
        
        /// <summary>
        ///  Virtual: On JSON Oberthur ATR Middleware Detection.
        /// </summary>
        /// <param name="logFilePath">Log file path (if required).</param>
        /// <returns>
        /// JSON Object String (Response)
        /// *Return string values can be checked against "DLLFAILURE" and "MEMERROR"
        /// for catering beyond lower level DLL calls.
        /// </returns>
        protected abstract string onJSONOTMiddlewareDetection(string logFilePath);

        /// <summary>
        ///  Virtual: Get Enrollment Mode.
        /// </summary>
        /// <param name="response">The Enrollment Mode response.</param>
        /// <param name="respSz">size of Enrollment Mode response</param>
        /// <param name="logFilePath">Log file path (if required).</param>
        /// <returns>True if successful.</returns>
        protected abstract bool onGetEnrollmentMode(ref byte[] response, ref uint respSz, string logFilePath);

        /// <summary>
        ///  Virtual: Get Series 8 ATR Middleware Detection.
        /// </summary>
        /// <param name="response">The Series 8 ATR Middleware Detection</param>
        /// <param name="respSz">size of Series 8 ATR Middleware Detection response</param>
        /// <param name="logFilePath">Log file path (if required).</param>
        /// <returns>True if successful.</returns>
        protected abstract bool onGetSeries8ATRMiddlewareDetection(ref byte[] response, ref uint respSz, string logFilePath);

        /// <summary>
        ///  Virtual: On Switching Enrollment Mode.
        /// </summary>
        /// <param name="enrollmentMode">'OT' Series 8 Enrollment Mode.</param>
        /// <param name="logFilePath">Log file path (if required).</param>
        /// <returns>True if successful</returns>
        protected abstract bool onSwitchEnrollmentMode(string enrollmentMode, string logFilePath);

        /// <summary>
        ///  Virtual: On Switching ATR Detetion Mode.
        /// </summary>
        /// <param name="ATRMode">ATR Mode for Detection.</param>
        /// <param name="logFilePath">Log file path (if required).</param>
        /// <returns>True if successful</returns>
        protected abstract bool onSetATRMiddlewareDetection(string ATRMode, string logFilePath);

        /// <summary>
        ///  Virtual: On SCard content validation.
        /// </summary>
        /// <param name="readerName">The name of the card reader.</param>
        /// <param name="logFilePath">Log file path (if required).</param>
        /// <returns>
        /// 1 (Success) Valid content.
        /// 0 (Success) No valid content.
        /// -1 (Failure in general)
        /// -2 (Failure to obtain Card Handle)
        /// </returns>
        protected abstract int onOTCheckCardContentValidity(string readerName, string logFilePath);

        /// <summary>
        ///  Virtual: On SCard content cache-clear or validation (with appropriate PIN).
        /// </summary>
        /// <param name="readerName">The name of the card reader.</param>
        /// <param name="pin">The SCard user pin code (0 if only Clear of Cache required).</param>
        /// <param name="logFilePath">Log file path (if required).</param>
        /// <returns>
        /// 1 (Success) If Validation Performed and content Valid
        /// 0 (Success) If no Validation Performed
        /// 2 (Success) If Validation Performed and content Invalid
        /// -2 (Failed to Obtain Card Handle)
        /// -3 (Failed to Clear Card Content Cache)
        /// -4 (Failed to Validate Card Content)
        /// </returns>
        protected abstract int onOTCheckCardContentAndCacheClear(string readerName, string pin, string logFilePath);

        /// <summary>
        /// Get the Currently supported Certificate ATR Mode.
        /// </summary>
        /// <param name="currATRMode">The Current ATR Mode.</param>
        /// <param name="logFilePath">Optional Override of log file path for DLL.</param>
        /// <returns>True if successful.</returns>
        public bool GetSeries8ATRMiddlewareDetection(ref AtrMode currATRMode, string logFilePath = null)
        {
            // Function Result.
            bool result = false;

            // Response Buffers.
            uint respSz = 256;
            byte[] response = new byte[256];


            // Ensure that the calling function is thread safe during the critical section.
            lock (cardOptsGuard)
            {
                // Check for log file path.
                if (logFilePath == null)
                    logFilePath = LogFilePath;

                // Get currently supported ATR Middleware Detection.
                result = onGetSeries8ATRMiddlewareDetection(ref response, ref respSz, logFilePath);

                // Check success.
                if (result)
                {
                    // Informational message.
                    string informative = null;

                    // Determin the current setting.
                    string ATRMiddlewareOption = System.Text.Encoding.ASCII.GetString(response, 0, (int)respSz);

                    // Set informational message flag.
                    if (_infoLogging)
                    {
                        informative = "Series 8 Cards will be detected by ";
                    }

                    // Compare Middleware Mode.
                    switch (ATRMiddlewareOption)
                    {
                        // Oberthur Mode.
                        case "PIVMINIDRIVER":

                            // Return the currently supported Enrollment Mode.
                            currATRMode = AtrMode.OBERTHUR;

                            // Set the Informational Logging.
                            if (_infoLogging)
                            {
                                informative += "Oberthur Middleware.";
                                NLog.LogManager.GetCurrentClassLogger()?.Info(informative);
                            }
                            break;

                        // Gemsafe Mode
                        case "GEMSAFE":

                            // Return the currently supported Enrollment Mode.
                            currATRMode = AtrMode.GEMALTO;

                            // Set the Informational Logging.
                            if (_infoLogging)
                            {
                                informative += "Gemalto middleware.";
                                NLog.LogManager.GetCurrentClassLogger()?.Info(informative);
                            }
                            break;

                        // Unknown Default options (which should never happen).
                        default:

                            // Return the currently supported Enrollment Mode.
                            currATRMode = AtrMode.UNKNOWN;

                            NLog.LogManager.GetCurrentClassLogger()?.Error("Unknown Middleware response for handling Series 8 Smart Cards. The DLL Log file may contain more information.");

                            // Set result to failure.
                            result = false;
                            break;
                    }
                }
                else
                {
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Failed to determine what Middleware handles Series 8 Smart Cards. The DLL Log file may contain more information.");
                    currATRMode = AtrMode.UNKNOWN;
                }
            }
            return result;
        }

        /// <summary>
        /// Set the Currently supported Certificate ATR Mode.
        /// </summary>
        /// <param name="eATRMode">The ATR Mode to be supported.</param>
        /// <param name="logFilePath">Optional Override of log file path for DLL.</param>
        /// <returns>True if successful.</returns>
        public bool SetSeries8MiddlewareDetection(AtrMode eATRMode, string logFilePath = null)
        {
            // Function Result.
            bool result = false;

            // Ensure that an updated state is obtained.
            if (eATRMode == AtrMode.UNKNOWN)
            {
                // Indicate error.
                result = false;

                // Exit Function.
                return result;
            }

            // Ensure that the calling function is thread safe during the critical section.
            lock (cardOptsGuard)
            {
                // Determine the required input state.
                string ATRMode = null;

                // Ensure Default log file path is used, if parameter was NULL.
                if (logFilePath == null)
                    logFilePath = LogFilePath;

                // Decide on Mode State to be set.
                switch (eATRMode)
                {
                    // Gemsafe Mode.
                    case AtrMode.GEMALTO:
                        ATRMode = "GEMSAFE";
                        break;

                    // Oberthur Mode.
                    case AtrMode.OBERTHUR:
                        ATRMode = "PIVMINIDRIVER";
                        break;
                }

                // Set the state.
                result = onSetATRMiddlewareDetection(ATRMode, logFilePath);

                // Check success.
                if (!result)
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Failed to set the ATR Middleware detection.");
            }
            return result;
        }

        /// <summary>
        /// Get the Currently Supported Enrollment Mode.
        /// </summary>
        /// <param name="currEnrollment">Current Enrollment Mode.</param>
        /// <param name="logFilePath">Optional Override of log file path for DLL.</param>
        /// <returns>True if successful.</returns>
        public bool GetEnrollmentMode(ref OTEnrollmentMode currEnrollment, string logFilePath = null)
        {
            // Function Result.
            bool result = false;

            // Response Buffers.
            uint respSz = 256;
            byte[] response = new byte[256];


            // Ensure that the calling function is thread safe during the critical section.
            lock (cardOptsGuard)
            {
                // Check for log file path.
                if (logFilePath == null)
                    logFilePath = LogFilePath;

                // Get currently supported Enrollment Mode.
                result = onGetEnrollmentMode(ref response, ref respSz, logFilePath);

                // Check success.
                if (result)
                {
                    // Informational message.
                    string informative = null;

                    // Determin the current setting.
                    string enrollment = System.Text.Encoding.ASCII.GetString(response,0, (int)respSz);
                    
                    // Set informational message flag.
                    if (_infoLogging)
                    {
                        informative = "Series 8 Card enrollment mode ";
                    }

                    // Compare Enrollment.
                    switch (enrollment)
                    {
                        // Agile Mode.
                        case "AGILE":

                            // Return the currently supported Enrollment Mode.
                            currEnrollment = OTEnrollmentMode.AGILE;

                            // Set the Informational Logging.
                            if (_infoLogging)
                            {
                                informative += "'AGILE' applet (Oberthur applet).";
                                NLog.LogManager.GetCurrentClassLogger()?.Info(informative);
                            }
                            break;

                        // Compatibility Mode.
                        case "COMPATIBILITY":

                            // Return the currently supported Enrollment Mode.
                            currEnrollment = OTEnrollmentMode.COMPATIBILITY;

                            // Set the Informational Logging.
                            if (_infoLogging)
                            {
                                informative += "'COMPATIBILIITY' (Gemalto compatible applet).";
                                NLog.LogManager.GetCurrentClassLogger()?.Info(informative);
                            }
                            break;

                        // Unknown.
                        default:
                            // Return the currently supported Enrollment Mode.
                            currEnrollment = OTEnrollmentMode.UNKNOWN;

                            NLog.LogManager.GetCurrentClassLogger()?.Error("Unknown Enrollment mode response for handling Series 8 Smart Cards. The DLL Log file may contain more information.");

                            // Set result to failure.
                            result = false;
                            break;
                    }
                }
                else
                {
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Failed to determine what Enrollment mode handles Series 8 Smart Cards. The DLL Log file may contain more information.");

                    // Return the currently supported Enrollment Mode.
                    currEnrollment = OTEnrollmentMode.UNAVAILABLE;
                }
            }
            return result;
        }

        /// <summary>
        ///  Switch Enrollment Mode (ID-Prime Series 8 Cards).
        /// </summary>
        /// <param name="eEnrollment">Indicate device Enrollment of interest.</param>
        /// <param name="logFilePath">Optional Override of log file path for DLL.</param>
        /// <returns>True if successful, False otherwise</returns>
        public bool SwitchEnrollmentMode(OTEnrollmentMode eEnrollment, string logFilePath = null)
        {
            // Function Result.
            bool result = false;

            // Check for valid values.
            if (eEnrollment == OTEnrollmentMode.UNKNOWN || eEnrollment == OTEnrollmentMode.UNAVAILABLE)
                return result;

            // Ensure that the calling function is thread safe during the critical section.
            lock (cardOptsGuard)
            {
                // Determin the required input state.
                string enrollment = null;

                // Ensure Default log file path is used, if parameter was NULL.
                if (logFilePath == null)
                    logFilePath = LogFilePath;

                // Decide on Enrollment State to be set.
                switch (eEnrollment)
                {
                    // Compatibility Mode.
                    case OTEnrollmentMode.COMPATIBILITY:
                        enrollment = "COMPATIBILITY";
                        break;

                    // Agile Mode.
                    case OTEnrollmentMode.AGILE:
                        enrollment = "AGILE";
                        break;
                }

                // Set the state.
                result = onSwitchEnrollmentMode(enrollment, logFilePath);

                // Check success.
                if (!result)
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Failed to set the ATR Middleware detection.");
            }
            return result;
        }

        /// <summary>
        /// Set the Oberthur Middleware Detection option.
        /// </summary>
        /// <param name="MWOption">Oberthur Middleware Detection option.</param>
        /// <param name="logFilePath">Optional Override of log file path for DLL.</param>
        /// <returns>
        /// 0 (success)
        /// 1 (DLL Logging Access Fail)
        /// 2 (Client string parameter access fail)
        /// 3 (Failed to allocate required Middleware detection option resource)
        /// 4 (Invalid Enrollment Mode)
        /// 5 (Failed to allocate required return buffer)
        /// 6 (Failed to get DataMember information from .NET Enrollment Mode string response)
        /// 7 (Success, but the System Default Enrollment Mode is returned).
        /// -99 (Unknown Middleware Detection option supplied).</returns>
        public int OTMiddlewareDetection(OTMiddlewareDetection MWOption, string logFilePath = null)
        {
            // Check for a valid option.
            if (MWOption == GARRADEX.CardCAPICSP.OTMiddlewareDetection.UNKNOWN)
                return -99;

            // Function result (0 on success).
            int result;

            // Ensure that the calling function is thread safe during the critical section.
            lock (cardOptsGuard)
            {
                // Ensure Default log file path is used, if parameter was NULL.
                if (logFilePath == null)
                    logFilePath = LogFilePath;

                // Perform the operation.
                result = onOTMiddlewareDetection(MWOption, logFilePath);

                // Check success.
                if (result != 0 && result != 7)
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Failed to set the ATR Middleware detection.");
            }
            return result;
        }

        /// <summary>
        ///  Get currently supported Oberthur Enrollment Mode. (Secondary JSON Method);
        /// </summary>
        /// <param name="logFilePath">Optional Override of log file path for DLL.</param>
        /// <returns>
        ///  Currently Supported Enrollment Mode in JSON representation, Unknown, or failure.
        ///  NULL on failure.
        /// </returns>
        public string OTJSONMiddlewareDetection(string logFilePath = null)
        {
            // Ensure Default log file path is used, if parameter was NULL.
            if (logFilePath == null)
                logFilePath = LogFilePath;

            // Retrieve from the JSON instance.
            return onJSONOTMiddlewareDetection(logFilePath);
        }

        /// <summary>
        /// Determine the content validity of the Oberthur Smart Card.
        /// </summary>
        /// <param name="readerName">The name of the card reader.</param>
        /// <param name="logFilePath">Optional Override of log file path for DLL.</param>
        /// <returns>
        /// 1 (Success) Valid content
        /// 0 (Success) No valid content
        /// -1 (Failure in general)
        /// -2 (Failure to obtain Card Handle)
        /// </returns>
        public int CheckCardContentValidity(string readerName, string logFilePath = null)
        {
            // Ensure Default log file path is used, if parameter was NULL.
            if (logFilePath == null)
                logFilePath = LogFilePath;

            // Perform the content validity check.
            return onOTCheckCardContentValidity(readerName, logFilePath);
        }

        /// <summary>
        /// Clear and/or validate the card content (conditionally if PIN is supplied).
        /// </summary>
        /// <param name="readerName">The name of the card reader.</param>
        /// <param name="pin">The SCard user pin code (0 if only Clear of Cache required).</param>
        /// <param name="logFilePath">Optional Override of log file path for DLL.</param>
        /// <returns>
        /// 1 (Success) If Validation Performed and content Valid
        /// 0 (Success) If no Validation Performed
        /// 2 (Success) If Validation Performed and content Invalid
        /// -2 (Failed to Obtain Card Handle)
        /// -3 (Failed to Clear Card Content Cache)
        /// -4 (Failed to Validate Card Content)
        /// </returns>
        public int CheckCardContentAndCacheClear(string readerName, string pin, string logFilePath = null)
        {
            // Ensure Default log file path is used, if parameter was NULL.
            if (logFilePath == null)
                logFilePath = LogFilePath;

            // Perform the content validity check.
            return onOTCheckCardContentAndCacheClear(readerName, pin, logFilePath);
        }

        #region SCard Object Options Methods (Overrides)

        /// <summary>
        ///  Get the PIN Retry Count for the Active Card.
        /// </summary>
        /// <param name="readerName">The name of the card reader.</param>
        /// <param name="retryCount">The maximum number of PIN attempts.</param>
        /// <param name="logFilePath">Optional Override of log file path for DLL.</param>
        /// <returns>0 on success, non-zero on failure.</returns>
        public override int GetSCardRetryCount(string readerName, ref int retryCount, string logFilePath = null)
        {
            // Function Result.
            int result;

            try
            {
                // Ensure Default log file path is used, if parameter was NULL.
                if (logFilePath == null)
                    logFilePath = LogFilePath;

                // Attempt to get the SCard Retry Count.
                result = onGetSCardRetryCount(readerName, ref retryCount, logFilePath);

                // Check PIN Validity.
                if (result == 0)
                    NLog.LogManager.GetCurrentClassLogger()?.Info("Successfully obtained the number of available PIN retries.");
                else
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Failed to obtain the number of available PIN retries.");
            }
            catch (Exception e)
            {
                // Log Exception Messages.
                NLog.LogManager.GetCurrentClassLogger()?.Error("Exception occurred - " + e.Message);
                result = 2;
            }
            return result;

        }

        /// <summary>
        ///  Validate a Card PIN number.
        /// </summary>
        /// <param name="readerName">The name of the card reader.</param>
        /// <param name="pinNumber">The pin number to validate.</param>
        /// <param name="retryCount">The maximum number of PIN attempts.</param>
        /// <param name="logFilePath">Optional Override of log file path for DLL.</param>
        /// <returns>0 on success, non-zero on failure.</returns>
        public override int ValidateSCardPIN(string readerName, string pinNumber, ref int retryCount, string logFilePath = null)
        {
            // Function Result.
            int result;

            try
            {
                // Ensure Default log file path is used, if parameter was NULL.
                if (logFilePath == null)
                    logFilePath = LogFilePath;

                // Attempt to Validate the SCard PIN.
                result = onValidateSCardPIN(readerName, pinNumber, ref retryCount, logFilePath);

                // Check PIN Validity.
                if (result == 0)
                    NLog.LogManager.GetCurrentClassLogger()?.Info(string.Format("Successfully validated Smart Card PIN. Retry Count = {0}.", retryCount));
                else
                    NLog.LogManager.GetCurrentClassLogger()?.Error(string.Format("Failed to validate Smart Card PIN. Retry Count = {0}. DLL logs may contain more information.", retryCount));
            }
            catch (Exception e)
            {
                // Log Exception Messages.
                NLog.LogManager.GetCurrentClassLogger()?.Error("Exception occurred - " + e.Message);
                result = 2;
            }
            return result;

        }

        /// <summary>
        ///  Get the Smart Card Serial Number.
        /// </summary>
        /// <param name="readerName">The name of the card reader.</param>
        /// <param name="serialNo">string representation of the Smart Card Serial Number</param>
        /// <param name="logFilePath">Optional Override of log file path for DLL.</param>
        /// <returns>0 on success, non-zero on failure.</returns>
        public override int GetSCardSerialNumber(string readerName, ref string serialNo, string logFilePath = null)
        {
            // Function Result.
            int result;

            try
            {
                // Ensure Default log file path is used, if parameter was NULL.
                if (logFilePath == null)
                    logFilePath = LogFilePath;

                // Attempt to Obtain the Smart Card Serial Number.
                IntPtr ptrSCSerialNumber = IntPtr.Zero;
                result = onGetSCardSerialNumber(readerName, ref ptrSCSerialNumber, logFilePath);

                // Check success.
                if (result == 0)
                {
                    // Conditionally extract the serial number.
                    string pString;
                    if (ptrSCSerialNumber == IntPtr.Zero || (pString = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(ptrSCSerialNumber)).Length == 0)
                    {
                        //  Log Failure.
                        NLog.LogManager.GetCurrentClassLogger()?.Error("Failed to obtain the Smart Card Serial Number. DLL logs may contain more information.");

                        // Assign empty data.
                        serialNo = string.Empty;

                        // Set result to failure.
                        result = 1;
                    }
                    else
                    {
                        // Return retrieved string information.
                        serialNo = pString;

                        // Ensure success.
                        result = 0;

                    }
                }
                else
                {
                    //  Log Failure.
                    NLog.LogManager.GetCurrentClassLogger()?.Error(string.Format("Failed to obtain the Smart Card Serial Number error Code {0}. DLL logs may contain more information.", result));

                    // Assign empty data.
                    serialNo = string.Empty;

                    // Set result to failure.
                    result = 1;
                }
            }
            catch (Exception e)
            {
                // Log Exception Messages.
                NLog.LogManager.GetCurrentClassLogger()?.Error("Exception occurred - " + e.Message);
                result = 2;
            }
            return result;
        }

        /// <summary>
        /// Enumerate Key Containers on the active smart card (supporting 'OT' applets).
        /// </summary>
        /// <param name="readerName">The name of the card reader being referenced.</param>
        /// <param name="appletDetails">The applet details if the functions will only operate on a certain
        /// applet instance. Null value indicates all applets or the default applet.</param>
        /// <param name="containers">The key container on the Smart Card (if success response).</param>
        /// <param name="logFilePath">Optional Override of log file path for DLL.</param>
        /// <returns>
        /// 0 on success.
        /// 1 Invalid parameter (case #1).
        /// 2 Unsupported applet.
        /// 3 Invalid applet details.
        /// 4 Failed to obtain the current Enrollment Mode.
        /// 5 Invalid enrollment mode was obtained.
        /// 6 Failed to switch to the current Enrollment Mode.
        /// 7 Failed to obtain key container details.
        /// 8 Failed to switch to the previous Enrollment Mode.
        /// 9 Exception occurred (caught runtime exception)
        /// </returns>
        public override int EnumerateKeyContainers(string readerName, AppletDetails appletDetails, ref List<KeyContainer> containers, string logFilePath = null)
        {
            // Function Response code.
            int response;

            // Initialised Mode.
            OTEnrollmentMode originalMode = OTEnrollmentMode.UNKNOWN;

            // Working response.
            List<KeyContainer> workingResponse = null;

            // Check reader name.
            if (readerName == null || appletDetails == null)
                return 1;

            // Ensure Default log file path is used, if parameter was NULL.
            if (logFilePath == null)
                logFilePath = LogFilePath;

            // Check applet support.
            if (!ContainsApplet(appletDetails))
            {
                NLog.LogManager.GetCurrentClassLogger()?.Error("Unsupported Applet selected.");
                return 2;
            }

            // Cast the appletDetails as applicable.
            HSOTSeries8CardAppletDetails oTSeries8CardAppletDetails = appletDetails as HSOTSeries8CardAppletDetails;

            // Check support for 'OT' Series 8 applet details support.
            if (oTSeries8CardAppletDetails == null || (appletDetails.AppletMask & SupportedAppletDetails.OBERTHURSERIES8) != SupportedAppletDetails.OBERTHURSERIES8)
            {
                NLog.LogManager.GetCurrentClassLogger()?.Error("Supplied Applet Details are not compatible with OT Series 8 Card Details.");
                return 3;
            }

            // Hold the card options from the mode switch through the operation to the restore.
            lock (cardOptsGuard)
            try
            {
                // Attempt to get the current enrollment mode.
                if (!GetEnrollmentMode(ref originalMode, logFilePath))
                {
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Failed to obtain the current Enrollment Mode.");
                    return 4;
                }
                // Check for valid mode.
                if (originalMode == OTEnrollmentMode.UNKNOWN || originalMode == OTEnrollmentMode.UNAVAILABLE)
                {
                    NLog.LogManager.GetCurrentClassLogger()?.Error("The returned Enrollment Mode is invalid.");
                    return 5;
                }

                // Response buffer.
                byte[] respBuf = new byte[3842];
                uint respBufSize = 3842;
                Array.Clear(respBuf, 0, (int)respBufSize);
                    
                // Check of current and required state match, switch if required.
                if (originalMode != oTSeries8CardAppletDetails.EnrollmentMode && !SwitchEnrollmentMode(oTSeries8CardAppletDetails.EnrollmentMode, logFilePath))
                {
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Failed to switch the Enrollment Mode to '" + appletDetails.AppletName + "'.");
                    return 6;
                }

                // Attempt to Enumerate the Key Container Names.
                response = onEnumerateKeyContainers(readerName, ref respBuf, ref respBufSize, logFilePath);

                // Check success.
                if (response == 0)
                {
                    // Initialise the key containers if required.
                    if (workingResponse == null)
                        workingResponse = new List<KeyContainer>();

                    // Extract the individual tokens.
                    int tokenOffset = 0;
                    int tokenLength;
                    while (tokenOffset < (int)respBufSize)
                    {
                        // Determine current token size.
                        for (tokenLength = 0; respBuf[tokenOffset + tokenLength] != 0 && tokenLength < (long)respBufSize; tokenLength++);

                        // Extract the Key Container ID and add to response.
                        string containerID = System.Text.Encoding.ASCII.GetString(respBuf, tokenOffset, tokenLength);
                        if (!string.IsNullOrEmpty(containerID))
                            workingResponse.Add(new KeyContainer(containerID));

                        // Determine next token offset.
                        tokenOffset += tokenLength + 1;
                    }
                }
                else
                {
                    NLog.LogManager.GetCurrentClassLogger()?.Error(string.Format("Failed Enumerate Key Containers for the  '{0}' applet. Error Code {1}.", oTSeries8CardAppletDetails.AppletName, response));
                    response = 7;
                }

                // Check of current and required state match, restore if they were different.
                if (originalMode != oTSeries8CardAppletDetails.EnrollmentMode && !SwitchEnrollmentMode(originalMode, logFilePath))
                {
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Failed to switch the Enrollment Mode to '" + appletDetails.AppletName + "'.");
                    return 8;
                }

                // Assign response.
                containers = workingResponse;
            }
            catch (Exception e)
            {
                NLog.LogManager.GetCurrentClassLogger()?.Error("Exception occurred whilst enumerating key containers - " + e.Message);

                // Attempt to switch back to original mode, if it was obtained.
                if (originalMode != OTEnrollmentMode.UNKNOWN && originalMode != OTEnrollmentMode.UNAVAILABLE && !SwitchEnrollmentMode(originalMode, logFilePath))
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Failed to switch the Enrollment Mode to '" + HSOTSeries8CardAppletDetails.GetEnrollmentModeString(originalMode) + "'.");


                // Return the exception response.
                response = 9;
            }

            // Return function result.
            return response;
        }

        /// <summary>
        /// Delete all Key Containers on the card for the supplied applet.
        /// </summary>
        /// <param name="readerName">The name of the card reader being referenced.</param>
        /// <param name="applet">The applet details.</param>
        /// <param name="pinCode">The user pin.</param>
        /// <param name="logFilePath">Optional Override of log file path for DLL.</param>
        /// <returns>0 on success, non-zero on failure.</returns>
        public override int DeleteAllContainersOnApplet(string readerName, AppletDetails applet, string pinCode, string logFilePath = null)
        {
            // Function Response code.
            int response;

            // Initialised Mode.
            OTEnrollmentMode originalMode = OTEnrollmentMode.UNKNOWN;

            // Cast the appletDetails as applicable.
            HSOTSeries8CardAppletDetails oTSeries8CardAppletDetails = applet as HSOTSeries8CardAppletDetails;

            // Check reader name.
            if (oTSeries8CardAppletDetails == null)
                return 1;

            // Ensure Default log file path is used, if parameter was NULL.
            if (logFilePath == null)
                logFilePath = LogFilePath;

            // Check applet support.
            if (!ContainsApplet(applet))
            {
                NLog.LogManager.GetCurrentClassLogger()?.Error("Unsupported Applet selected.");
                return 2;
            }

            // Hold the card options from the mode switch through the operation to the restore.
            lock (cardOptsGuard)
            try
            {
                // Attempt to get the current enrollment mode.
                if (!GetEnrollmentMode(ref originalMode, logFilePath))
                {
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Failed to obtain the current Enrollment Mode.");
                    return 2;
                }

                // Check of current and required state match, switch if required.
                if (oTSeries8CardAppletDetails.EnrollmentMode != OTEnrollmentMode.UNKNOWN && oTSeries8CardAppletDetails.EnrollmentMode != OTEnrollmentMode.UNAVAILABLE && oTSeries8CardAppletDetails.EnrollmentMode != originalMode && !SwitchEnrollmentMode(oTSeries8CardAppletDetails.EnrollmentMode, logFilePath))
                {
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Failed to switch the Enrollment Mode to '" + oTSeries8CardAppletDetails.EnrollmentModeString + "'.");
                    return 3;
                }

                // Attempt to delete all the key containers on the applet.
                response = onDeleteAllContainersOnApplet(readerName, pinCode, logFilePath);
                if (response != 0)
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Failed to delete all Key Containers on Applet '" + oTSeries8CardAppletDetails.EnrollmentModeString + "'.");

                // Check of current and required state match, restore if they were different.
                if (oTSeries8CardAppletDetails.EnrollmentMode != OTEnrollmentMode.UNKNOWN && oTSeries8CardAppletDetails.EnrollmentMode != OTEnrollmentMode.UNAVAILABLE && oTSeries8CardAppletDetails.EnrollmentMode != originalMode && !SwitchEnrollmentMode(originalMode, logFilePath))
                {
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Failed to switch the Enrollment Mode to '" + oTSeries8CardAppletDetails.EnrollmentModeString + "'.");
                    return 4;
                }
            }
            catch (Exception e)
            {
                NLog.LogManager.GetCurrentClassLogger()?.Error("Exception occurred whilst attempting to delete all Key Containers on applet '" + oTSeries8CardAppletDetails.EnrollmentModeString + "' - " + e.Message);

                // Attempt to switch back to original mode, if it was obtained.
                if (oTSeries8CardAppletDetails.EnrollmentMode != OTEnrollmentMode.UNKNOWN && oTSeries8CardAppletDetails.EnrollmentMode != OTEnrollmentMode.UNAVAILABLE && oTSeries8CardAppletDetails.EnrollmentMode != originalMode && !SwitchEnrollmentMode(originalMode, logFilePath))
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Failed to switch the Enrollment Mode to '" + oTSeries8CardAppletDetails.EnrollmentModeString + "'.");

                // Return the exception response.
                response = 5;
            }

            // Return function result.
            return response;
        }

        /// <summary>
        /// Delete the supplied key container on the card for the supplied applet.
        /// </summary>
        /// <param name="readerName">The name of the card reader being referenced.</param>
        /// <param name="applet">The applet details.</param>
        /// <param name="keyContainer">The key container ID to be deleted (if empty, all key containers are removed).</param>
        /// <param name="pinCode">The user pin.</param>
        /// <param name="logFilePath">Optional Override of log file path for DLL.</param>
        /// <returns>0 on success, non-zero on failure.</returns>
        public override int DeleteKeyContainer(string readerName, AppletDetails applet, string keyContainer, string pinCode, string logFilePath = null)
        {
            // Function Response code.
            int response;

            // Initialised Mode.
            OTEnrollmentMode originalMode = OTEnrollmentMode.UNKNOWN;

            // Cast the appletDetails as applicable.
            HSOTSeries8CardAppletDetails oTSeries8CardAppletDetails = applet as HSOTSeries8CardAppletDetails;

            // Check reader name.
            if (oTSeries8CardAppletDetails == null)
                return 1;

            // Ensure Default log file path is used, if parameter was NULL.
            if (logFilePath == null)
                logFilePath = LogFilePath;

            // Check applet support.
            if (!ContainsApplet(applet))
            {
                NLog.LogManager.GetCurrentClassLogger()?.Error("Unsupported Applet selected.");
                return 2;
            }

            // Hold the card options from the mode switch through the operation to the restore.
            lock (cardOptsGuard)
            try
            {
                // Attempt to get the current enrollment mode.
                if (!GetEnrollmentMode(ref originalMode, logFilePath))
                {
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Failed to obtain the current Enrollment Mode.");
                    return 2;
                }

                // Check of current and required state match, switch if required.
                if (oTSeries8CardAppletDetails.EnrollmentMode != OTEnrollmentMode.UNKNOWN && oTSeries8CardAppletDetails.EnrollmentMode != OTEnrollmentMode.UNAVAILABLE && oTSeries8CardAppletDetails.EnrollmentMode != originalMode && !SwitchEnrollmentMode(oTSeries8CardAppletDetails.EnrollmentMode, logFilePath))
                {
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Failed to switch the Enrollment Mode to '" + oTSeries8CardAppletDetails.EnrollmentModeString + "'.");
                    return 3;
                }

                // Attempt to delete the key container on the applet.
                Console.WriteLine("PERFORM DELTION OF KEY CONTAINER!");
                response = onDeleteKeyContainer(readerName, pinCode, keyContainer, logFilePath);
                if (response != 0)
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Failed to delete the key container '" + keyContainer + "' from applet '" + oTSeries8CardAppletDetails.EnrollmentModeString + "' from the active Smart Card.");

                // Check of current and required state match, restore if they were different.
                if (oTSeries8CardAppletDetails.EnrollmentMode != OTEnrollmentMode.UNKNOWN && oTSeries8CardAppletDetails.EnrollmentMode != OTEnrollmentMode.UNAVAILABLE && oTSeries8CardAppletDetails.EnrollmentMode != originalMode && !SwitchEnrollmentMode(originalMode, logFilePath))
                {
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Failed to switch the Enrollment Mode to '" + oTSeries8CardAppletDetails.EnrollmentModeString + "'.");
                    return 4;
                }
            }
            catch (System.Exception e)
            {
                NLog.LogManager.GetCurrentClassLogger()?.Error("Exception occurred whilst deleting key container - " + e.Message);

                // Attempt to switch back to original mode, if it was obtained.
                if (oTSeries8CardAppletDetails.EnrollmentMode != OTEnrollmentMode.UNKNOWN && oTSeries8CardAppletDetails.EnrollmentMode != OTEnrollmentMode.UNAVAILABLE && oTSeries8CardAppletDetails.EnrollmentMode != originalMode && !SwitchEnrollmentMode(originalMode, logFilePath))
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Failed to switch the Enrollment Mode to '" + oTSeries8CardAppletDetails.EnrollmentModeString + "'.");

                // Return the exception response.
                response = 5;
            }

            // Return function result.
            return response;
        }

        /// <summary>
        /// Get the certificate by the applet container.
        /// </summary>
        /// <param name="readerName">The name of the card reader being referenced.</param>
        /// <param name="applet">The applet details.</param>
        /// <param name="keyContainer">The key container where the certificate is held.</param>
        /// <param name="pinCode">The user pin number.</param>
        /// <param name="rawCertificate">The returned raw certificate.</param>
        /// <param name="rawCertificateSize">The raw certificate size.</param>
        /// <param name="subject">The subject name of the raw certificate.</param>
        /// <param name="logFilePath">Optional Override of log file path for DLL.</param>
        /// <returns>0 on success, non-zero on failure.</returns>
        public override int GetCertificateByContainer(string readerName, AppletDetails applet, string keyContainer, string pinCode, ref byte[] rawCertificate, ref uint rawCertificateSize, ref string subject, string logFilePath = null)
        {
            // Response object.
            int response;

            // Initialised Mode.
            OTEnrollmentMode originalMode = OTEnrollmentMode.UNKNOWN;

            // Cast the appletDetails as applicable.
            HSOTSeries8CardAppletDetails oTSeries8CardAppletDetails = applet as HSOTSeries8CardAppletDetails;

            // Hold the card options from the mode switch through the operation to the restore.
            lock (cardOptsGuard)
            try
            {
                // Check applet details.
                if (oTSeries8CardAppletDetails == null)
                    return 1;

                // Ensure Default log file path is used, if parameter was NULL.
                if (logFilePath == null)
                    logFilePath = LogFilePath;

                // Check applet support.
                if (!ContainsApplet(applet))
                {
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Unsupported Applet selected.");
                    return 2;
                }

                // Attempt to get the current enrollment mode.
                if (!GetEnrollmentMode(ref originalMode, logFilePath))
                {
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Failed to obtain the current Enrollment Mode.");
                    return 2;
                }

                // Check of current and required state match, switch if required.
                if (oTSeries8CardAppletDetails.EnrollmentMode != OTEnrollmentMode.UNKNOWN && oTSeries8CardAppletDetails.EnrollmentMode != OTEnrollmentMode.UNAVAILABLE && oTSeries8CardAppletDetails.EnrollmentMode != originalMode && !SwitchEnrollmentMode(oTSeries8CardAppletDetails.EnrollmentMode, logFilePath))
                {
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Failed to switch the Enrollment Mode to '" + oTSeries8CardAppletDetails.EnrollmentModeString + "'.");
                    return 3;
                }

                // Certificate response.
                rawCertificate = new byte[8192];
                rawCertificateSize = 8192;
                Array.Clear(rawCertificate, 0, (int)rawCertificateSize);

                // Subject response.
                byte[] respArr = new byte[1024];
                uint respMax = 1024;
                Array.Clear(respArr, 0, (int)respMax);

                // Attempt to get the certificate from the Key Container.
                response = onGetCertificateByContainer(readerName, keyContainer, pinCode, ref rawCertificate, ref rawCertificateSize, ref respArr, ref respMax, logFilePath);

                // Check success of certificate obtain.
                if (response != 0)
                {
                    // Log.
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Failed to get certificate from Key Container '" + keyContainer + "' on Applet '" + applet.AppletName + "'.");

                    // Assign a null value to the out subject name.
                    subject = null;
                }
                else
                {
                    // Extract the subject name.
                    subject = System.Text.Encoding.ASCII.GetString(respArr, 0, (int)respMax);
                }

                // Check of current and required state match, restore if they were different.
                if (oTSeries8CardAppletDetails.EnrollmentMode != OTEnrollmentMode.UNKNOWN && oTSeries8CardAppletDetails.EnrollmentMode != OTEnrollmentMode.UNAVAILABLE && oTSeries8CardAppletDetails.EnrollmentMode != originalMode && !SwitchEnrollmentMode(originalMode, logFilePath))
                {
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Failed to switch the Enrollment Mode to '" + oTSeries8CardAppletDetails.EnrollmentModeString + "'.");

                    // Assign a null value to the out subject name.
                    subject = null;

                    return 4;
                }
            }
            catch (System.Exception e)
            {
                NLog.LogManager.GetCurrentClassLogger()?.Error("Exception occurred whilst attempting to get the certificate data for container '" + keyContainer + "' on applet '" + applet.AppletName + "' - " + e.Message);

                // Attempt to switch back to original mode, if it was obtained.
                if (oTSeries8CardAppletDetails.EnrollmentMode != OTEnrollmentMode.UNKNOWN && oTSeries8CardAppletDetails.EnrollmentMode != OTEnrollmentMode.UNAVAILABLE && oTSeries8CardAppletDetails.EnrollmentMode != originalMode && !SwitchEnrollmentMode(originalMode, logFilePath))
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Failed to switch the Enrollment Mode to '" + oTSeries8CardAppletDetails.EnrollmentModeString + "'.");

                // Assign a null value to the out subject name.
                subject = null;

                // Return the exception response.
                response = 5;
            }

            // Return function result.
            return response;
        }

        /// <summary>
        /// Get the Smart Card ATR.
        /// </summary>
        /// <param name="readerName">The name of the card reader.</param>
        /// <param name="ATRValue">Smart Card ATR if successful.</param>
        /// <param name="logFilePath">Optional Override of log file path for DLL.</param>
        /// <returns>0 on success, non-zero on failure.</returns>
        public override int GetSCardATR(string readerName, ref string ATRValue, string logFilePath = null)
        {
            // Ensure Default log file path is used, if parameter was NULL.
            if (logFilePath == null)
                logFilePath = LogFilePath;

            // Function Result.
            int result;

            try
            {
                // Ensure Default log file path is used, if parameter was NULL.
                if (logFilePath == null)
                    logFilePath = LogFilePath;

                // Attempt to get the SCard ATR.
                result = onGetSCardATR(readerName, ref ATRValue, logFilePath);

                // Check Result.
                if (result == 0)
                {
                    // Log Success Message.
                    NLog.LogManager.GetCurrentClassLogger()?.Info("Successfully obtained the Smart Card ATR '" + ATRValue + "'.");
                }
                else
                {
                    // Log Failure Message.
                    NLog.LogManager.GetCurrentClassLogger()?.Error(string.Format("Failed to obtain Smart Card ATR. Error Code {0}. The DLL logs may contain more information.", result));
                }
            }
            catch (Exception e)
            {
                // Log Exception Messages.
                NLog.LogManager.GetCurrentClassLogger()?.Error("Exception occurred - " + e.Message);
                result = 2;
            }
            return result;

        }

        /// <summary>
        /// Create a key pair on the smart card.
        /// </summary>
        /// <param name="readerName">The name of the card reader.</param>
        /// <param name="applet">The applet details.</param>
        /// <param name="keyContainer">The key container for which the key pair will be created.</param>
        /// <param name="pinCode">The user pin number.</param>
        /// <param name="keySize">The key size in bits.</param>
        /// <param name="CDN">The Common Name required for the certificate.</param>
        /// <param name="certType">The type of certificate required (if applicable).</param>
        /// <param name="certRequest">The returned certificate request data.</param>
        /// <param name="certRequestSize">The returned certificate request size.</param>
        /// <param name="logFilePath">Optional Override of log file path for DLL.</param>
        /// <returns>0 on success, non-zero on failure.</returns>
        public override int CreateKeyPair(string readerName, AppletDetails applet, string keyContainer, string pinCode, string keySize, string CDN, string certType, ref byte[] certRequest, ref uint certRequestSize, string logFilePath = null)
        {
            // Response object.
            int response;

            // Initialised Mode.
            OTEnrollmentMode originalMode = OTEnrollmentMode.UNKNOWN;

            // Cast the appletDetails as applicable.
            HSOTSeries8CardAppletDetails oTSeries8CardAppletDetails = applet as HSOTSeries8CardAppletDetails;

            // Check applet details.
            if (oTSeries8CardAppletDetails == null)
                return 1;

            // Ensure Default log file path is used, if parameter was NULL.
            if (logFilePath == null)
                logFilePath = LogFilePath;

            // Check applet support.
            if (!ContainsApplet(applet))
            {
                NLog.LogManager.GetCurrentClassLogger()?.Error("Unsupported Applet selected.");
                return 2;
            }

            // Hold the card options from the mode switch through the operation to the restore.
            lock (cardOptsGuard)
            try
            {
                // Attempt to get the current enrollment mode.
                if (!GetEnrollmentMode(ref originalMode, logFilePath))
                {
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Failed to obtain the current Enrollment Mode.");
                    return 2;
                }

                // Check of current and required state match, switch if required.
                if (oTSeries8CardAppletDetails.EnrollmentMode != OTEnrollmentMode.UNKNOWN && oTSeries8CardAppletDetails.EnrollmentMode != OTEnrollmentMode.UNAVAILABLE && oTSeries8CardAppletDetails.EnrollmentMode != originalMode && !SwitchEnrollmentMode(oTSeries8CardAppletDetails.EnrollmentMode, logFilePath))
                {
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Failed to switch the Enrollment Mode to '" + oTSeries8CardAppletDetails.EnrollmentModeString + "'.");
                    return 3;
                }

                // Attempt to Create the key pair.
                response = onCreateKeyPair(readerName, keyContainer, pinCode, keySize, CDN, certType, ref certRequest, ref certRequestSize, logFilePath);
                if (response != 0)
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Failed to create Key Pair for Key Container '" + keyContainer + "' on Applet '" + applet.AppletName + "'.");

                // Check of current and required state match, restore if they were different.
                if (oTSeries8CardAppletDetails.EnrollmentMode != OTEnrollmentMode.UNKNOWN && oTSeries8CardAppletDetails.EnrollmentMode != OTEnrollmentMode.UNAVAILABLE && oTSeries8CardAppletDetails.EnrollmentMode != originalMode && !SwitchEnrollmentMode(originalMode, logFilePath))
                {
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Failed to switch the Enrollment Mode to '" + oTSeries8CardAppletDetails.EnrollmentModeString + "'.");
                    return 4;
                }
            }
            catch (System.Exception e)
            {
                NLog.LogManager.GetCurrentClassLogger()?.Error("Exception occurred whilst creating key pair - " + e.Message);

                // Attempt to switch back to original mode, if it was obtained.
                if (oTSeries8CardAppletDetails.EnrollmentMode != OTEnrollmentMode.UNKNOWN && oTSeries8CardAppletDetails.EnrollmentMode != OTEnrollmentMode.UNAVAILABLE && oTSeries8CardAppletDetails.EnrollmentMode != originalMode && !SwitchEnrollmentMode(originalMode, logFilePath))
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Failed to switch the Enrollment Mode to '" + oTSeries8CardAppletDetails.EnrollmentModeString + "'.");

                // Return the exception response.
                response = 5;
            }

            // Return function result.
            return response;
        }

        /// <summary>
        /// Import a certificate to the Smart Card.
        /// </summary>
        /// <param name="readerName">The name of the card reader.</param>
        /// <param name="applet">The applet details.</param>
        /// <param name="keyContainer">The key container for which the certificate request will be pinned too after successful import.</param>
        /// <param name="userPin">The user pin number.</param>
        /// <param name="certificateName">The certificate name if required.</param>
        /// <param name="certificateData">The certificate data (if required).</param>
        /// <param name="certificateDataSize">The certificate data size (if applicable).</param>
        /// <param name="certType">The type of certificate required (if applicable).</param>
        /// <param name="logFilePath">Optional Override of log file path for DLL.</param>
        /// <returns>0 on success, non-zero on failure.</returns>
        public override int ImportCertificate(string readerName, AppletDetails applet, string keyContainer, string userPin, string certificateName, byte[] certificateData, uint certificateDataSize, string certType, string logFilePath = null)
        {
            // Response object.
            int response;

            // Initialised Mode.
            OTEnrollmentMode originalMode = OTEnrollmentMode.UNKNOWN;

            // Cast the appletDetails as applicable.
            HSOTSeries8CardAppletDetails oTSeries8CardAppletDetails = applet as HSOTSeries8CardAppletDetails;

            // Check applet details.
            if (oTSeries8CardAppletDetails == null)
                return 1;

            // Ensure Default log file path is used, if parameter was NULL.
            if (logFilePath == null)
                logFilePath = LogFilePath;

            // Check applet support.
            if (!ContainsApplet(applet))
            {
                NLog.LogManager.GetCurrentClassLogger()?.Error("Unsupported Applet selected.");
                return 2;
            }

            // Hold the card options from the mode switch through the operation to the restore.
            lock (cardOptsGuard)
            try
            {
                // Attempt to get the current enrollment mode.
                if (!GetEnrollmentMode(ref originalMode, logFilePath))
                {
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Failed to obtain the current Enrollment Mode.");
                    return 2;
                }

                // Check of current and required state match, switch if required.
                if (oTSeries8CardAppletDetails.EnrollmentMode != OTEnrollmentMode.UNKNOWN && oTSeries8CardAppletDetails.EnrollmentMode != OTEnrollmentMode.UNAVAILABLE && oTSeries8CardAppletDetails.EnrollmentMode != originalMode && !SwitchEnrollmentMode(oTSeries8CardAppletDetails.EnrollmentMode, logFilePath))
                {
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Failed to switch the Enrollment Mode to '" + oTSeries8CardAppletDetails.EnrollmentModeString + "'.");
                    return 3;
                }

                // Attempt to import the certificate.
                response = onImportCertificate(readerName, keyContainer, userPin, certificateName, certificateData, certificateDataSize, certType, logFilePath);
                if (response != 0)
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Failed to create Key Pair for Key Container '" + keyContainer + "' on Applet '" + applet.AppletName + "'.");

                // Check of current and required state match, restore if they were different.
                if (oTSeries8CardAppletDetails.EnrollmentMode != OTEnrollmentMode.UNKNOWN && oTSeries8CardAppletDetails.EnrollmentMode != OTEnrollmentMode.UNAVAILABLE && oTSeries8CardAppletDetails.EnrollmentMode != originalMode && !SwitchEnrollmentMode(originalMode, logFilePath))
                {
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Failed to switch the Enrollment Mode to '" + oTSeries8CardAppletDetails.EnrollmentModeString + "'.");
                    return 4;
                }
            }
            catch (System.Exception e)
            {
                NLog.LogManager.GetCurrentClassLogger()?.Error("Exception occurred whilst importing certificate  - " + e.Message);

                // Attempt to switch back to original mode, if it was obtained.
                if (oTSeries8CardAppletDetails.EnrollmentMode != OTEnrollmentMode.UNKNOWN && oTSeries8CardAppletDetails.EnrollmentMode != OTEnrollmentMode.UNAVAILABLE && oTSeries8CardAppletDetails.EnrollmentMode != originalMode && !SwitchEnrollmentMode(originalMode, logFilePath))
                    NLog.LogManager.GetCurrentClassLogger()?.Error("Failed to switch the Enrollment Mode to '" + oTSeries8CardAppletDetails.EnrollmentModeString + "'.");

                // Return the exception response.
                response = 5;
            }

            // Return function result.
            return response;
        }
        #endregion
    }
}

/*
 * Acts as the abstract base for each smart card back end, declaring public card operations and
 * protected on* hooks that derived classes implement. The base itself holds only two pieces of
 * shared state: a lazily created list of supported applets and the log file path. Each piece has
 * its own lock, so applet calls and log-path calls do not contend. AddApplet fills the list, and
 * SupportedApplets and ContainsApplet read it.
 */
namespace GARRADEX.CardCAPICSP
{
    using NLog;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    [SuppressMessage("ReSharper", "RedundantExtendsListEntry"), SuppressMessage("ReSharper", "RedundantAppendStatement")]
    public abstract class SCardCppDll : ISCardCppDll
    {
        /// <summary>
        /// This is the backing store for LogFilePath. The constructor sets it, and afterwards the
        /// property reads and writes it under logGuard.
        /// </summary>
        protected string LogFilePathLocal;
        /// <summary>
        /// It stays null until the first AddApplet call, so SupportedApplets returns null before
        /// any applet is added.
        /// </summary>
        private List<AppletDetails> _supportedApplets;

        protected object Guard = new object();
        protected object appletGuard = new object();
        protected object logGuard = new object();

        protected SCardCppDll(string logFilePathLocal)
        {
            LogFilePathLocal = logFilePathLocal;
        }

        /// <summary>
        /// Returns 0 on success and 1 if an exception is caught. No duplicate check is made, so
        /// adding the same details twice leaves two entries.
        /// </summary>
        public int AddApplet(AppletDetails details)
        {
            int retVal = 0;

            try
            {
                // The list is created inside the lock so that two threads making a first call do
                // not each create a list and lose one thread's entry.
                lock (appletGuard)
                {
                    if (_supportedApplets == null)
                        _supportedApplets = new List<AppletDetails>();

                    _supportedApplets.Add(details);
                }
            }
            catch (Exception err)
            {
                var logger = LogManager.GetCurrentClassLogger();

                logger?.Error("Exception occurred - " + err.Message);
                retVal = 1;
            }

            return retVal;
        }

        /// <summary>
        /// Returns the live list reference, not a copy. The lock covers only the field read, so a
        /// caller iterating the result is outside it.
        /// </summary>
        public List<AppletDetails> SupportedApplets
        {
            get
            {
                lock(appletGuard)
                {
                    return _supportedApplets;
                }
            }
        }
        /// <summary>
        /// Returns true only when the list exists and both tests pass: Contains finds details, and
        /// some entry has the same AppletID. A null list gives false without logging.
        /// </summary>
        public bool ContainsApplet(AppletDetails details)
        {
            var result = false;
            try
            {
                // With no braces, the lock spans the whole if statement. The early return inside
                // it releases the lock on the way out.
                lock (appletGuard)
                if (_supportedApplets != null)
                {
                    // Failing either test logs and returns false. An object whose AppletID matches
                    // still fails if Contains does not find it.
                    if (!_supportedApplets.Contains(details) || _supportedApplets.Find(i => i.AppletID == details.AppletID) == null)
                    {
                        var logger = LogManager.GetCurrentClassLogger();

                        logger?.Error($"Applet '{details.AppletName}' with applet ID of '{details.AppletID}' does not exist in on Smart Card.");

                        return false;
                    }

                    result = true;
                }
            }
            catch (Exception err)
            {
                var logger = LogManager.GetCurrentClassLogger();

                logger?.Error("Exception occurred - " + err.Message);
                // Any exception, including a null details argument reaching the property access,
                // ends as false.
                result = false;
            }


            return result;
        }

        /// <summary>
        /// Each public operation takes a reader name and returns an int, passing outputs back
        /// through ref parameters. Derived classes must implement every one.
        /// </summary>
        public abstract int GetSCardRetryCount(string readerName, ref int retryCount, string logFilePath = null);
        public abstract int ValidateSCardPIN(string readerName, string pinNumber, ref int retryCount, string logFilePath = null);
        public abstract int GetSCardSerialNumber(string readerName, ref string serialNo, string logFilePath = null);
        public abstract int EnumerateKeyContainers(string readerName, AppletDetails applet, ref List<KeyContainer> containers, string logFilePath = null);
        public abstract int DeleteKeyContainer(string readerName, AppletDetails applet, string keyContainer, string pinCode, string logFilePath = null);
        public abstract int DeleteAllContainersOnApplet(string readerName, AppletDetails applet, string pinCode, string logFilePath = null);
        public abstract int GetSCardATR(string readerName, ref string ATRValue, string logFilePath = null);
        public abstract int GetCertificateByContainer(string readerName, AppletDetails applet, string keyContainer, string pinCode, ref byte[] rawCertificate, ref uint rawCertificateSize, ref string subject, string logFilePath = null);
        public abstract int CreateKeyPair(string readerName, AppletDetails applet, string keyContainer, string pinCode, string keySize, string CDN, string certType, ref byte[] certRequest, ref uint certRequestSize, string logFilePath = null);
        public abstract int ImportCertificate(string readerName, AppletDetails applet, string KeyContainer, string pinCode, string certificateName, byte[] certificateData, uint certificateDataSize, string certType, string logFilePath = null);

        public string LogFilePath
        {
            get
            {
                lock(logGuard)
                {
                    return LogFilePathLocal;
                }
            }

            set
            {
                lock(logGuard)
                {
                    LogFilePathLocal = value;
                }
            }
        }
        /// <summary>
        /// These protected hooks use lower-level shapes than the public operations. The serial
        /// number arrives as an IntPtr, the container list and subject arrive as raw byte buffers
        /// with sizes, and no hook takes AppletDetails. In onDeleteAllContainersOnApplet,
        /// logFilePath has no default.
        /// </summary>
        protected abstract int onGetSCardATR(string ReaderName, ref string ATRValue, string logFilePath = null);
        protected abstract int onValidateSCardPIN(string readerName, string pinNumber, ref int retryCount, string logFilePath = null);
        protected abstract int onGetSCardSerialNumber(string readerName, ref IntPtr serialNo, string logFilePath = null);
        protected abstract int onGetSCardRetryCount(string readerName, ref int retryCount, string logFilePath = null);
        protected abstract int onEnumerateKeyContainers(string readerName, ref byte[] response, ref uint respSz, string logFilePath = null);
        protected abstract int onDeleteKeyContainer(string readerName, string pinCode, string KeyContainerName, string logFilePath = null);
        protected abstract int onDeleteAllContainersOnApplet(string readerName, string pinCode, string logFilePath);
        protected abstract int onGetCertificateByContainer(string readerName, string keyContainer, string pinCode, ref byte[] rawCertificate, ref uint rawCertificateSize, ref byte[] rawSubject, ref uint rawSubjectSize, string logFilePath = null);
        protected abstract int onCreateKeyPair(string readerName, string keyContainer, string pinCode, string keySize, string CDN, string certType, ref byte[] certRequest, ref uint certRequestSize, string logFilePath = null);
        protected abstract int onImportCertificate(string readerName, string KeyContainer, string userPin, string certificateName, byte[] certificateData, uint certificateDataSize, string certType, string logFilePath = null);
    }
}

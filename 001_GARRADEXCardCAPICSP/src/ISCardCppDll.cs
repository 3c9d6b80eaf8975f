/*
 * Declares a card access layer that keeps a list of supported applets and runs operations on the
 * card in a named reader. Each operation takes the reader's name, returns an int status and hands
 * its data back through ref parameters, such as the retry count, serial number or ATR, or a
 * certificate or request with its byte size. Calls scoped to an applet take an AppletDetails,
 * container calls also name a key container, and any call can be given an optional log file path.
 */
using System.Collections.Generic;

namespace GARRADEX.CardCAPICSP
{
    public interface ISCardCppDll
    {
        int AddApplet(AppletDetails details);
        List<AppletDetails> SupportedApplets { get; }
        bool ContainsApplet(AppletDetails details);
        int GetSCardRetryCount(string readerName, ref int retryCount, string logFilePath = null);
        int ValidateSCardPIN(string readerName, string pinNumber, ref int retryCount, string logFilePath = null);
        int GetSCardSerialNumber(string readerName, ref string serialNo, string logFilePath = null);
        int EnumerateKeyContainers(string readerName, AppletDetails applet, ref List<KeyContainer> containers, string logFilePath = null);
        int DeleteKeyContainer(string readerName, AppletDetails applet, string keyContainer, string pinCode, string logFilePath = null);
        int DeleteAllContainersOnApplet(string readerName, AppletDetails applet, string pinCode, string logFilePath = null);
        int GetSCardATR(string readerName, ref string ATRValue, string logFilePath = null);
        int GetCertificateByContainer(string readerName, AppletDetails applet, string keyContainer, string pinCode, ref byte[] rawCertificate, ref uint rawCertificateSize, ref string subject, string logFilePath = null);
        int CreateKeyPair(string readerName, AppletDetails applet, string keyContainer, string pinCode, string keySize, string CDN, string certType, ref byte[] certRequest, ref uint certRequestSize, string logFilePath = null);
        int ImportCertificate(string readerName, AppletDetails applet, string KeyContainer, string pinCode, string certificateName, byte[] certificateData, uint certificateDataSize, string certType, string logFilePath = null);
        string LogFilePath { get; set; }
    }
}

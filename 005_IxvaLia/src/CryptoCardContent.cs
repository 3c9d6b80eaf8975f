using System.Security.Cryptography.X509Certificates;

namespace IxvaLia
{
    /// <summary>
    /// Class that represents content of a smart card
    /// </summary>
    public class CryptoCardContent
    {
        /// <summary>
        /// KeySpec = AT_KEYEXCHANGE / AT_SIGNATURE
        /// </summary>
        public int dwKeySpec;
        /// <summary>
        /// Card reader name
        /// </summary>
        public string cardReaderName;
        /// <summary>
        /// key container name 
        /// </summary>
        public string containerName;
        /// <summary>
        /// Full certificate path - SecureKEY/"CertificateName"
        /// </summary>
        public string fullContainerPath;
        /// <summary>
        /// Act as flag of error or warning present.
        /// Every n'th bit is set when some data on smart card cannot be readable
        /// 0 - certificateData
        /// 1 - containerName, dwKeySpec
        /// 2 - key pair
        /// 3 - HardwareId
        /// 4 - CspName
        /// </summary>
        public CryptoCardContentFlags flags;
        /// <summary>
        /// Certificate itself
        /// </summary>
        public X509Certificate2 certificate;
        /// <summary>
        /// Raw Certificate data
        /// </summary>
        public byte[] certificateData;
    }
}

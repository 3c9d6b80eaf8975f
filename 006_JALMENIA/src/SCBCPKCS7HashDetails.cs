using IxvaLia;
using System;
using System.Security.Cryptography;

namespace JALMENIA
{
    /// <summary>
    /// Class describing the hash details required for the Smart Card 
    /// </summary>
    internal class SCBCPKCS7HashDetails
    {
        /// <summary>
        /// Hash Algorithm Object
        /// </summary>
        public HashAlgorithm Algorithm;
        /// <summary>
        /// Hash Algorithm Name
        /// </summary>
        public HashAlgorithmName AlgorithmName;
        /// <summary>
        /// Hash Algorithm CAPI define
        /// </summary>
        public CRYPT_ALG_IDENTIFIER AlgorithmIdentifier;
        /// <summary>
        /// Hash Algorithm OID
        /// </summary>
        public string OID = string.Empty;

    }
}

/*
 * Collects the names of CryptoAPI cryptographic service providers as static string fields, so
 * callers can pick a provider by name without retyping the literal text.
 */
namespace IxvaLia
{
    public static class CryptProviders
    {
        public static string MS_DEF_PROV = "Microsoft Base Cryptographic Provider v1.0";
        public static string MS_ENHANCED_PROV = "Microsoft Enhanced Cryptographic Provider v1.0";
        public static string MS_STRONG_PROV = "Microsoft Strong Cryptographic Provider";
        public static string MS_DEF_RSA_SIG_PROV = "Microsoft RSA Signature Cryptographic Provider";
        public static string MS_DEF_RSA_SCHANNEL_PROV = "Microsoft RSA SChannel Cryptographic Provider";
        public static string MS_DEF_DSS_PROV = "Microsoft Base DSS Cryptographic Provider";
        public static string MS_DEF_DSS_DH_PROV = "Microsoft Base DSS and Diffie-Hellman Cryptographic Provider";
        public static string MS_ENH_DSS_DH_PROV = "Microsoft Enhanced DSS and Diffie-Hellman Cryptographic Provider";
        public static string MS_DEF_DH_SCHANNEL_PROV = "Microsoft DH SChannel Cryptographic Provider";
        public static string MS_SCARD_PROV = "Microsoft Base Smart Card Crypto Provider";
        /// <summary>
        /// The @ prefix changes nothing here, since this text holds no backslashes or escape
        /// sequences.
        /// </summary>
        public static string MS_ENH_RSA_AES_PROV = @"Microsoft Enhanced RSA and AES Cryptographic Provider";
        /// <summary>
        /// Identical to the entry above except for the added " (Prototype)" suffix at the end.
        /// </summary>
        public static string MS_ENH_RSA_AES_PROV_XP = @"Microsoft Enhanced RSA and AES Cryptographic Provider (Prototype)";
    }
}

using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace IxvaLia
{
    public struct CERT_BLOB
    {
        public uint cbData;
        public IntPtr pbData;
    }
    public struct CERT_CONTEXT
    {
        // Specifies the encoding type of the certificate. The following encoding type is defined: X509_ASN_ENCODING 
        public uint dwCertEncodingType;

        // Contains a pointer to a BYTE array that contains the encoded certificate.
        public IntPtr pbCertEncoded;

        // Specifies the number of bytes in the encoded certificate. 
        public uint cbCertEncoded;

        // Contains a pointer to a CERT_INFO struct that contains information about the encoded certificate. 
        public IntPtr pCertInfo;

        // Contains the certificate store handle. 
        public IntPtr hCertStore;
    }
    public struct CERT_EXTENSION
    {
        // Contains the extension identifier.
        public String pszObjId;

        // Set to TRUE if the extension is critical; otherwise, set to FALSE
        public bool fCritical;

        // Contains the value of the extension. 
        public CRYPT_OBJID_BLOB Value;
    }

    public struct CERT_NAME_BLOB
    {
        public UInt32 cbData;
        public IntPtr pbData;
    }
    public struct CERT_NAME_INFO
    {
        // Number of RDNs in an array. 
        public UInt32 cRDN;

        // Pointer to an array of RDNs.
        public IntPtr rgRDN;
    }
    public struct CERT_PUBLIC_KEY_INFO
    {
        public CRYPT_ALGORITHM_IDENTIFIER Algorithm;
        public CRYPT_BIT_BLOB PublicKey;
    }
    public struct CERT_RDN
    {
        public uint cRDNAttr;
        public IntPtr rgRDNAttr;
    }
    public struct CERT_RDN_ATTR
    {
        public String pszObjId;
        public uint dwValueType;
        public CERT_RDN_VALUE_BLOB Value;
    }
    public struct CERT_RDN_VALUE_BLOB
    {
        public uint cbData;
        public IntPtr pbData;
    }
    public struct CERT_REQUEST_INFO
    {
        public const uint CERT_REQUEST_V1 = 0;
        public uint dwVersion;
        public CERT_NAME_BLOB Subject;
        public CERT_PUBLIC_KEY_INFO SubjectPublicKeyInfo;
        public uint cAttribute;
        public IntPtr rgAttribute;
    }
    public struct CERT_SIGNED_CONTENT_INFO
    {
        public CRYPT_DER_BLOB ToBeSigned;
        public CRYPT_ALGORITHM_IDENTIFIER SignatureAlgorithm;
        public CRYPT_BIT_BLOB Signature;
    }
    public struct CRL_BLOB
    {
        public UInt32 cbData;
        public IntPtr pbData;
    }
    public struct CRYPTOAPI_BLOB
    {
        public uint cbData;
        public IntPtr pbData;
    }
    public struct CRYPT_ALGORITHM_IDENTIFIER
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public String pszObjId;
        public CRYPTOAPI_BLOB Parameters;
    }

    public enum CRYPT_ALG_IDENTIFIER : uint
    {
        UNKNOWN                       = 0x00000000,
        CALG_MD2                = 0x00008001,       // MD2 hash algorithm.
        CALG_MD4                = 0x00008002,       // MD4 hash algorithm.
        CALG_MD5                = 0x00008003,       // MD5 hash algorithm.
        CALG_SHA                = 0x00008004,       // SHA hash algorithm.
        CALG_SHA1                = 0x00008004,       // SHA hash algorithm.
        CALG_MAC                = 0x00008005,       // MAC (Message Authentication Code) algorithm.
        CALG_RSA_SIGN            = 0x00002400,       // RSA public key signature.
        CALG_DSS_SIGN            = 0x00002200,       // DSA public key signature.
        CALG_NO_SIGN            =  0x00002000,       // Reserved: Not supported
        CALG_RSA_KEYX           =  0x0000A400,       // RSA public key exchange
        CALG_DES                =  0x00006601,       // DES encryption algorithm.
        CALG_3DES_112           =  0x00006609,       // Two-key triple DES encryption with effective key length equal to 112 bits.
        CALG_3DES               =  0x00006603,       // Three-key triple DES encryption algorithm.
        CALG_DESX               =  0x00006604,       // DESX encryption algorithm.
        CALG_RC2                =  0x00006602,       // RC2 block encryption algorithm.
        CALG_RC4                =  0x00006801,       // RC4 stream encryption algorithm.
        CALG_SEAL               =  0x00006802,       // SEAL encryption algorithm.
        CALG_DH_SF              =  0x0000AA01,       // Diffie-Hellman key exchange algorithm, with public keys following the key exchange standard.
        CALG_DH_EPHEM           =  0x0000AA02,       // Ephemeral Diffie-Hellman key exchange algorithm.
        CALG_AGREEDKEY_ANY      =  0x0000AA03,       // Diffie-Hellman features.
        CALG_KEA_KEYX           =  0x0000AA04,       // KEA key exchange algorithm.
        CALG_HUGHES_MD5         =  0x0000A003,       // Hughes MD5 hash algorithm.
        CALG_SKIPJACK           =  0x0000660A,       // Skipjack block encryption algorithm (previously called Clipper).
        CALG_TEK                =  0x0000660B,       // Skipjack key exchange algorithm.
        CALG_CYLINK_MEK         =  0x0000660C,       // Cylink MEK Block Cipher 64 (DES56+8)
        CALG_SSL3_SHAMD5        =  0x00008008,       // SSL3 MD5/SHA hash algorithm.
        CALG_SSL3_MASTER        =  0x00004C01,       // SSL3 Master Derive
        CALG_SCHANNEL_MASTER_HASH = 0x00004C02,      // SSL3 Master Hash
        CALG_SCHANNEL_MAC_KEY   =  0x00004C03,       // SSL3 MAC Keys
        CALG_SCHANNEL_ENC_KEY   =  0x00004C07,       // SSL3 Encryption Key
        CALG_PCT1_MASTER        =  0x00004C04,       // PCT1 Master Derive
        CALG_SSL2_MASTER        =  0x00004C05,       // SSL2 Master Derive
        CALG_TLS1_MASTER        =  0x00004C06,       // SSL3 Master Derive
        CALG_RC5                =  0x0000660D,       // RC5 block encryption algorithm.
        CALG_HMAC               =  0x00008009,       // HMAC keyed hash algorithm.
        CALG_TLS1PRF            =  0x0000800A,       // TLS1 Pseudorandom PRF function
        CALG_HASH_REPLACE_OWF   =  0x0000800B,       // hash replace owf algorithm
        CALG_AES_128            =  0x0000660E,       // AES 128 bit key
        CALG_AES_192            =  0x0000660F,       // AES 192 bit key
        CALG_AES_256            =  0x00006610,       // AES 256 bit key
        CALG_AES                =  0x00006611,       // Either AES 128, 192 or 256 depending on the size of the key
        CALG_SHA_256            =  0x0000800C,       // SHA 256
        CALG_SHA_384            =  0x0000800D,       // SHA 384
        CALG_SHA_512            =  0x0000800E,       // SHA 512
        CALG_ECDH               =  0x0000AA05,       // ECC Diffie-Hellman Ephemeral
        CALG_ECMQV              =  0x0000A001,       // ECC Menezes, Qu, Vanstone
        CALG_ECDSA              =  0x00002203        // ECDSA signing algorithm
    }

    public enum CRYPT_ALG_SID : uint
    {
        ALG_SID_ANY = 0,

        // RSA sub-ids
        ALG_SID_RSA_ANY = 0,
        ALG_SID_RSA_PKCS = 1,
        ALG_SID_RSA_MSATWORK = 2,
        ALG_SID_RSA_ENTRUST = 3,
        ALG_SID_RSA_PGP = 4,

        // DSS sub-ids
        ALG_SID_DSS_ANY = 0,
        ALG_SID_DSS_PKCS = 1,
        ALG_SID_DSS_DMS = 2,
        ALG_SID_ECDSA = 3,

        // Block cipher sub ids
        // DES sub_ids
        ALG_SID_DES = 1,
        ALG_SID_3DES = 3,
        ALG_SID_DESX = 4,
        ALG_SID_IDEA = 5,
        ALG_SID_CAST = 6,
        ALG_SID_SAFERSK64 = 7,
        ALG_SID_SAFERSK128 = 8,
        ALG_SID_3DES_112 = 9,
        ALG_SID_CYLINK_MEK = 12,
        ALG_SID_RC5 = 13,

        ALG_SID_AES_128 = 14,
        ALG_SID_AES_192 = 15,
        ALG_SID_AES_256 = 16,
        ALG_SID_AES = 17,

        ALG_SID_SKIPJACK = 10,
        ALG_SID_TEK = 11,

        CRYPT_MODE_CBCI = 6,       // ANSI CBC Interleaved
        CRYPT_MODE_CFBP = 7,       // ANSI CFB Pipelined
        CRYPT_MODE_OFBP = 8,       // ANSI OFB Pipelined
        CRYPT_MODE_CBCOFM = 9,       // ANSI CBC + OF Masking
        CRYPT_MODE_CBCOFMI = 10,       // ANSI CBC + OFM Interleaved

        // RC2 sub-ids
        ALG_SID_RC2 = 2,
        // RC4 sub-ids
        ALG_SID_RC4 = 1,
        ALG_SID_SEAL = 2,
        // Diffie-Hellman sub-ids
        ALG_SID_DH_SANDF = 1,
        ALG_SID_DH_EPHEM = 2,
        ALG_SID_AGREED_KEY_ANY = 3,
        ALG_SID_KEA = 4,
        ALG_SID_ECDH = 5,
        // Hash sub ids
        ALG_SID_MD2 = 1,
        ALG_SID_MD4 = 2,
        ALG_SID_MD5 = 3,
        ALG_SID_SHA = 4,
        ALG_SID_SHA1 = 4,
        ALG_SID_MAC = 5,
        ALG_SID_RIPEMD = 6,
        ALG_SID_RIPEMD160 = 7,
        ALG_SID_SSL3SHAMD5 = 8,
        ALG_SID_HMAC = 9,
        ALG_SID_TLS1PRF = 10,
        ALG_SID_HASH_REPLACE_OWF = 11,
        ALG_SID_SHA_256 = 12,
        ALG_SID_SHA_384 = 13,
        ALG_SID_SHA_512 = 14,

        // secure channel sub ids
        ALG_SID_SSL3_MASTER = 1,
        ALG_SID_SCHANNEL_MASTER_HASH = 2,
        ALG_SID_SCHANNEL_MAC_KEY = 3,
        ALG_SID_PCT1_MASTER = 4,
        ALG_SID_SSL2_MASTER = 5,
        ALG_SID_TLS1_MASTER = 6,
        ALG_SID_SCHANNEL_ENC_KEY = 7,
        ALG_SID_ECMQV = 1,

        ALG_SID_EXAMPLE = 80
    }

    public enum CRYPT_ALG_TYPE : uint
    {
        ALG_TYPE_ANY = 0,
        ALG_TYPE_DSS = (1 << 9),
        ALG_TYPE_RSA = (2 << 9),
        ALG_TYPE_BLOCK = (3 << 9),
        ALG_TYPE_STREAM = (4 << 9),
        ALG_TYPE_DH = (5 << 9),
        ALG_TYPE_SECURECHANNEL = (6 << 9)
    }

    public struct CRYPT_ATTRIBUTE
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public String pszObjId;
        public UInt32 cValue;
        public IntPtr rgValue;
    }
    public struct CRYPT_ATTR_BLOB
    {
        public UInt32 cbData;
        public IntPtr pbData;
    }
    public struct CRYPT_BIT_BLOB
    {
        public UInt32 cbData;
        public IntPtr pbData;
        public Int32 cUnusedBits;
    }
    public enum CRYPT_CERT_PROPERTY : uint
    {
        CERT_KEY_PROV_HANDLE_PROP_ID = 0x00000001,
        CERT_KEY_PROV_INFO_PROP_ID = 0x00000002,
        CERT_SHA1_HASH_PROP_ID = 0x00000003,
        CERT_MD5_HASH_PROP_ID = 0x00000004,
        CERT_HASH_PROP_ID = 0x00000003,
        CERT_KEY_CONTEXT_PROP_ID = 0x00000005,
        CERT_KEY_SPEC_PROP_ID = 0x00000006,
        CERT_IE30_RESERVED_PROP_ID = 0x00000007,
        CERT_PUBKEY_HASH_RESERVED_PROP_ID = 0x00000008,
        CERT_ENHKEY_USAGE_PROP_ID = 0x00000009,
        CERT_CTL_USAGE_PROP_ID = 0x00000009,
        CERT_NEXT_UPDATE_LOCATION_PROP_ID = 0x0000000A,
        CERT_FRIENDLY_NAME_PROP_ID = 0x0000000B,
        CERT_PVK_FILE_PROP_ID = 0x0000000C,
        CERT_DESCRIPTION_PROP_ID = 0x0000000D,
        CERT_ACCESS_STATE_PROP_ID = 0x0000000E,
        CERT_SIGNATURE_HASH_PROP_ID = 0x0000000F,
        CERT_SMART_CARD_DATA_PROP_ID = 0x00000010,
        CERT_EFS_PROP_ID = 0x00000011,
        CERT_FORTEZZA_DATA_PROP_ID = 0x00000012,
        CERT_ARCHIVED_PROP_ID = 0x00000013,
        CERT_KEY_IDENTIFIER_PROP_ID = 0x00000014,
        CERT_AUTO_ENROLL_PROP_ID = 0x00000015,
        CERT_PUBKEY_ALG_PARA_PROP_ID = 0x00000016,
        CERT_CROSS_CERT_DIST_POINTS_PROP_ID = 0x00000017,
        CERT_ISSUER_PUBLIC_KEY_MD5_HASH_PROP_ID = 0x00000018,
        CERT_SUBJECT_PUBLIC_KEY_MD5_HASH_PROP_ID = 0x00000019,
        CERT_ENROLLMENT_PROP_ID = 0x0000001A,
        CERT_DATE_STAMP_PROP_ID = 0x0000001B,
        CERT_ISSUER_SERIAL_NUMBER_MD5_HASH_PROP_ID = 0x0000001C,
        CERT_SUBJECT_NAME_MD5_HASH_PROP_ID = 0x0000001D,
        CERT_EXTENDED_ERROR_INFO_PROP_ID = 0x0000001E,
        CERT_RENEWAL_PROP_ID = 0x00000040,
        CERT_ARCHIVED_KEY_HASH_PROP_ID = 0x00000041,
        CERT_AUTO_ENROLL_RETRY_PROP_ID = 0x00000042,
        CERT_AIA_URL_RETRIEVED_PROP_ID = 0x00000043,
        CERT_AUTHORITY_INFO_ACCESS_PROP_ID = 0x00000044,
        CERT_BACKED_UP_PROP_ID = 0x00000045,
        CERT_OCSP_RESPONSE_PROP_ID = 0x00000046,
        CERT_REQUEST_ORIGINATOR_PROP_ID = 0x00000047,
        CERT_SOURCE_LOCATION_PROP_ID = 0x00000048,
        CERT_SOURCE_URL_PROP_ID = 0x00000049,
        CERT_NEW_KEY_PROP_ID = 0x0000004A,
        CERT_OCSP_CACHE_PREFIX_PROP_ID = 0x0000004B,
        CERT_SMART_CARD_ROOT_INFO_PROP_ID = 0x0000004C,
        CERT_NO_AUTO_EXPIRE_CHECK_PROP_ID = 0x0000004D,
        CERT_NCRYPT_KEY_HANDLE_PROP_ID = 0x0000004E,
        CERT_HCRYPTPROV_OR_NCRYPT_KEY_HANDLE_PROP_ID = 0x0000004F,
        CERT_SUBJECT_INFO_ACCESS_PROP_ID = 0x00000050,
        CERT_CA_OCSP_AUTHORITY_INFO_ACCESS_PROP_ID = 0x00000051,
        CERT_CA_DISABLE_CRL_PROP_ID = 0x00000052,
        CERT_ROOT_PROGRAM_CERT_POLICIES_PROP_ID = 0x00000053,
        CERT_ROOT_PROGRAM_NAME_CONSTRAINTS_PROP_ID = 0x00000054,
        CERT_SUBJECT_OCSP_AUTHORITY_INFO_ACCESS_PROP_ID = 0x00000055,
        CERT_SUBJECT_DISABLE_CRL_PROP_ID = 0x00000056,
        CERT_CEP_PROP_ID = 0x00000057,
        CERT_SIGN_HASH_CNG_ALG_PROP_ID = 0x00000059,
        CERT_SCARD_PIN_ID_PROP_ID = 0x0000005A,
        CERT_SCARD_PIN_INFO_PROP_ID = 0x0000005B,
        CERT_SUBJECT_PUB_KEY_BIT_LENGTH_PROP_ID = 0x0000005C,
        CERT_PUB_KEY_CNG_ALG_BIT_LENGTH_PROP_ID = 0x0000005D,
        CERT_ISSUER_PUB_KEY_BIT_LENGTH_PROP_ID = 0x0000005E,
        CERT_ISSUER_CHAIN_SIGN_HASH_CNG_ALG_PROP_ID = 0x0000005F,
        CERT_ISSUER_CHAIN_PUB_KEY_CNG_ALG_BIT_LENGTH_PROP_ID = 0x00000060,
        CERT_NO_EXPIRE_NOTIFICATION_PROP_ID = 0x00000061,
        CERT_AUTH_ROOT_SHA256_HASH_PROP_ID = 0x00000062,
        CERT_NCRYPT_KEY_HANDLE_TRANSFER_PROP_ID = 0x00000063,
        CERT_HCRYPTPROV_TRANSFER_PROP_ID = 0x00000064,
        CERT_SMART_CARD_READER_PROP_ID = 0x00000065,
        CERT_SEND_AS_TRUSTED_ISSUER_PROP_ID = 0x00000066,
        CERT_KEY_REPAIR_ATTEMPTED_PROP_ID = 0x00000067,
        CERT_DISALLOWED_FILETIME_PROP_ID = 0x00000068,
        CERT_ROOT_PROGRAM_CHAIN_POLICIES_PROP_ID = 0x00000069,
        CERT_SMART_CARD_READER_NON_REMOVABLE_PROP_ID = 0x0000006A,
        CERT_SHA256_HASH_PROP_ID = 0x0000006B,
        CERT_SCEP_SERVER_CERTS_PROP_ID = 0x0000006C,
        CERT_SCEP_RA_SIGNATURE_CERT_PROP_ID = 0x0000006D,
        CERT_SCEP_RA_ENCRYPTION_CERT_PROP_ID = 0x0000006E,
        CERT_SCEP_CA_CERT_PROP_ID = 0x0000006F,
        CERT_SCEP_SIGNER_CERT_PROP_ID = 0x00000070,
        CERT_SCEP_NONCE_PROP_ID = 0x00000071,
        CERT_SCEP_ENCRYPT_HASH_CNG_ALG_PROP_ID = 0x00000072,
        CERT_SCEP_FLAGS_PROP_ID = 0x00000073,
        CERT_FIRST_RESERVED_PROP_ID = 0x00000074,
        CERT_LAST_RESERVED_PROP_ID = 0x00007FFF,
        CERT_FIRST_USER_PROP_ID = 0x00008000,
        CERT_LAST_USER_PROP_ID = 0x0000FFFF
    }

    public enum CRYPT_CLASS_ALG : uint
    {
        ALG_CLASS_ANY = 0,
        ALG_CLASS_SIGNATURE = (1 << 13),
        ALG_CLASS_MSG_ENCRYPT = (2 << 13),
        ALG_CLASS_DATA_ENCRYPT = (3 << 13),
        ALG_CLASS_HASH = (4 << 13),
        ALG_CLASS_KEY_EXCHANGE = (5 << 13),
        ALG_CLASS_ALL = (7 << 13)
    }

    public enum CRYPT_CTX_FLAGS : uint
    {
        //Default flag value
        CRYPT_NONE           = 0x0,
        //Uses the default security context (verification only).
        CRYPT_VERIFYCONTEXT  = 0xF0000000,
        //Creates a new key container with the name specified by pszContainer.
        CRYPT_NEWKEYSET      = 0x8,
         //Deletes the container with the name specified by pszContainer.
        CRYPT_DELETEKEYSET   = 0x10,
         //Creates the result in a machine store rather than a user store.
        CRYPT_MACHINE_KEYSET = 0x20,
        CRYPT_SILENT         = 0x40,
        CRYPT_DEFAULT_CONTAINER_OPTIONAL = 0x80,
    }
    public struct CRYPT_DATA_BLOB
    {
        public uint cbData;
        public IntPtr pbData;
    }
    public struct CRYPT_DER_BLOB
    {
        public uint cbData;
        public IntPtr pbData;
    }
    public struct CRYPT_DIGEST_BLOB
    {
        public UInt32 cbData;
        public IntPtr pbData;
    }
    
    public enum CRYPT_GENKEY_FLAGS : uint
    {
        CRYPT_NONE            = 0,
        CRYPT_EXPORTABLE      = 0x00000001,  // 0x00000001
        CRYPT_USER_PROTECTED  = 0x00000002,  // 0x00000002
        CRYPT_CREATE_SALT     = 0x00000004,  // 0x00000004
        CRYPT_UPDATE_KEY      = 0x00000008,  // 0x00000008
        CRYPT_NO_SALT         = 0x00000010,  // 0x00000010
        CRYPT_PREGEN          = 0x00000040,  // 0x00000040
        CRYPT_RECIPIENT       = 0x00000010,  // 0x00000010
        CRYPT_INITIATOR       = 0x00000040,  // 0x00000040
        CRYPT_ONLINE          = 0x00000080,  // 0x00000080
        CRYPT_SF              = 0x00000100,  // 0x00000100
        CRYPT_CREATE_IV       = 0x00000200,  // 0x00000200
        CRYPT_KEK             = 0x00000400,  // 0x00000400
        CRYPT_DATA_KEY        = 0x00000800,  // 0x00000800
        CRYPT_VOLATILE        = 0x00001000,  // 0x00001000
        CRYPT_SGCKEY          = 0x00002000,  // 0x00002000
        CRYPT_USER_PROTECTED_STRONG = 0x00100000,
        CRYPT_ARCHIVABLE  = 0x00004000,
        CRYPT_FORCE_KEY_PROTECTION_HIGH = 0x00008000,
        RSA1024BIT_KEY        = 0x04000000   // 0x04000000
    }

    public struct CRYPT_HASH_BLOB
    {
        public UInt32 cbData;
        public IntPtr pbData;
    }
    public enum CRYPT_HASH_PARAMETER : uint
    {
        HP_ALGID = 0x0001,
        HP_HASHVAL = 0x0002,
        HP_HASHSIZE = 0x0004,
        HP_HMAC_INFO = 0x0005,
        HP_TLS1PRF_LABEL = 0x0006,
        HP_TLS1PRF_SEED = 0x0007
    }
    public struct CRYPT_INTEGER_BLOB
    {
        public UInt32 cbData;
        public IntPtr pbData;
    }

    public struct CRYPT_KEY_PROV_INFO
    {
        public IntPtr pwszContainerName;
        public IntPtr pwszProvName;
        public UInt32 dwProvType;
        public UInt32 dwFlags;
        public UInt32 cProvParam;
        public IntPtr rgProvParam;
        public UInt32 dwKeySpec;
    }
    
    public struct CRYPT_KEY_PROV_PARAM
    {
        public uint dwParam;
        public IntPtr pbData;
        public uint cbData;
        public uint dwFlags;
    }
    public struct CRYPT_OBJID_BLOB
    { 
        public uint cbData;
        public IntPtr pbData;
    }
    public enum CRYPT_PARAM : uint
    {
        PP_KEYEXCHANGE_PIN = 32,
    }
    public enum CRYPT_PROVIDER_TYPES : uint
    {
        PROV_RSA_FULL = 1,
        PROV_RSA_SIG,
        PROV_DSS,
        PROV_FORTEZZA,
        PROV_MS_EXCHANGE,
        PROV_SSL,
        PROV_RSA_SCHANNEL = 12,
        PROV_DSS_DH,
        PROV_EC_ECDSA_SIG,
        PROV_EC_ECNRA_SIG,
        PROV_EC_ECDSA_FULL,
        PROV_EC_ECNRA_FULL,
        PROV_DH_SCHANNEL,
        PROV_SPYRUS_LYNKS = 20,
        PROV_RNG,
        PROV_INTEL_SEC,
        PROV_REPLACE_OWF,
        PROV_RSA_AES,
    }
    public struct CRYPT_UINT_BLOB
    {
        public UInt32 cbData;
        public IntPtr pbData;
    }
    public struct CSCERT_CONTEXT
    {
        // Specifies the encoding type of the certificate. The following encoding type is defined: X509_ASN_ENCODING 
        public uint dwCertEncodingType;

        // Contains a pointer to a BYTE array that contains the encoded certificate.
        public byte[] pbCertEncoded;

        // Specifies the number of bytes in the encoded certificate. 
        public uint cbCertEncoded;

        // Contains a pointer to a CERT_INFO struct that contains information about the encoded certificate. 
        public CSCERT_INFO pCertInfo;

        // Contains the certificate store handle. 
        public IntPtr hCertStore;
    }
    public struct CSCERT_INFO
    {
        public uint dwVersion;
        public CRYPT_INTEGER_BLOB SerialNumber;
        public CRYPT_ALGORITHM_IDENTIFIER SignatureAlgorithm;
        public CERT_NAME_BLOB Issuer;
        public FILETIME NotBefore;
        public FILETIME NotAfter;
        public CERT_NAME_BLOB Subject;
        public CERT_PUBLIC_KEY_INFO SubjectPublicKeyInfo;
        public CRYPT_BIT_BLOB IssuerUniqueId;
        public CRYPT_BIT_BLOB SubjectUniqueId;
        public uint cExtension;
        public CERT_EXTENSION[] rgExtension;
    }


    public struct DATA_BLOB
    {
        public uint cbData;
        public IntPtr pbData;
    }

    public enum CryptoAPIReturnCodes
    {
        SUCCESS = 0,
        EXCEPTION
    }

    public enum CryptoCardContentFlags
    {
        UNKNOWN,
        CARD_READER_NAME = 1,
        KEYCONTAINER_NAME = 2,
        KEYCONTAINER_PATH = 4,
        KEYSPEC = 8,
        CERTIFICATE_DATA = 16,
        CERTIFICATE = 32
    }

    public struct FILETIME
    {
        public UInt32 dwLowDateTime;
        public UInt32 dwHighDateTime;
    }
}

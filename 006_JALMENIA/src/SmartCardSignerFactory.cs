/*
 * Plugs a smart card key into BouncyCastle's CMS signing through ISignatureFactory. The factory
 * maps a hash name to an RSA signature algorithm identifier. Each calculator it creates wraps a
 * new SmartCardSigner, which buffers every byte BouncyCastle streams into it. When the signature
 * is requested, the signer hashes the buffer in managed code, opens the card's key container
 * through CryptoAPI and presents the PIN. It then loads the digest into a CryptoAPI hash object,
 * signs it and stores the digest back on the factory. The reader name, certificate, PIN and hash
 * name are shared with every signer the factory creates.
 */
using System;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

using IxvaLia;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using NLog;
using System.Runtime.InteropServices;
using TaltaRen;

namespace JALMENIA
{
    /// <summary>
    /// Smart Card Signature Factory class used to Sign X509Certificates
    /// </summary>
    internal class SmartCardSignerFactory : ISignatureFactory
    {
        /// <summary>
        /// Smart Card Signer Factory Constructor.<br />
        /// This constructor creates an object used to compute the signature of a given hash using a X509 Certificate.
        /// </summary>
        /// <param name="readerName">Name of the smart card reader</param>
        /// <param name="certificate">Certificate used for signing</param>
        /// <param name="pin">Pin for the smart card</param>
        /// <param name="hashAlgorithm">hash algorithm used to sign</param>
        /// <exception cref="ArgumentException"></exception>
        public SmartCardSignerFactory(string readerName, X509Certificate2 certificate, SecureString pin, string hashAlgorithm)
        {
            // Null or blank arguments are rejected with ArgumentException before any hash name is
            // looked at.
            if(string.IsNullOrWhiteSpace(readerName))
            {
                throw new ArgumentException("Certificate argument is invalid for SmartCardSignerFactory");
            }
            if(certificate == null)
            {
                throw new ArgumentException("Certificate argument is invalid for SmartCardSignerFactory");
            }
            if(pin == null)
            {
                throw new ArgumentException("Pin argument is invalid");
            }
            if(hashAlgorithm == null)
            {
                throw new ArgumentException("Hash Algorithm argument is invalid");
            }

            // Matching is exact and case-sensitive, so only these four names in these two
            // spellings are accepted; "sha256", for example, throws. The identifier is always RSA
            // with the named hash, and it is reported through AlgorithmDetails.
            if (hashAlgorithm == "SHA1" || hashAlgorithm == "SHA-1")
            {
                AlgorithmDetails = new AlgorithmIdentifier(PkcsObjectIdentifiers.Sha1WithRsaEncryption);
            }
            else if (hashAlgorithm == "SHA256" || hashAlgorithm == "SHA-256")
            {
                AlgorithmDetails = new AlgorithmIdentifier(PkcsObjectIdentifiers.Sha256WithRsaEncryption);
            }
            else if (hashAlgorithm == "SHA384" || hashAlgorithm == "SHA-384")
            {
                AlgorithmDetails = new AlgorithmIdentifier(PkcsObjectIdentifiers.Sha384WithRsaEncryption);
            }
            else if (hashAlgorithm == "SHA512" || hashAlgorithm == "SHA-512")
            {
                AlgorithmDetails = new AlgorithmIdentifier(PkcsObjectIdentifiers.Sha512WithRsaEncryption);
            }
            else
            {
                throw new ArgumentException("Unsupported Hash Algorithm provided");
            }
            this.ReaderName = readerName;
            // The raw hash name is kept because GenerateSignature maps it again, to a .NET hash
            // and a CryptoAPI algorithm id.
            this.HashingAlgorithm = hashAlgorithm;
            this.Certificate = certificate;
            this.Pin = pin;
        }





        /// <summary>
        /// Gets the signature algorithm identifier
        /// </summary>
        public object AlgorithmDetails { get; }
        /// <summary>
        /// Each call returns a fresh signer with an empty buffer. Init ignores its arguments and
        /// only resets, so passing null parameters is fine. The DefaultSignatureCalculator stream
        /// forwards written bytes to the signer, and its result calls GenerateSignature.
        /// </summary>
        public IStreamCalculator<IBlockResult> CreateCalculator()
        {
            SmartCardSigner signer = new SmartCardSigner(this);
            signer.Init(true, null);
            return new DefaultSignatureCalculator(signer);
        }
        public string HashingAlgorithm { get; set; }
        /// <summary>
        /// Holds the digest from the most recent successful signature and is set back to null when
        /// one fails. Signers from the same factory all write here, so the last call wins.
        /// </summary>
        public byte[] MessageDigest { get; set; }
        public string ReaderName { get; set; }
        /// <summary>
        /// Gets or Sets the X509Certificate used for Signing operations
        /// </summary>
        public X509Certificate2 Certificate { get; set; }
        /// <summary>
        /// Gets or Secures the Pin for the smart card
        /// </summary>
        public SecureString Pin { get; set; }

        /// <summary>
        /// Smart Card Signing class. This class uses the default Signing Algorithm to Sign data.
        /// </summary>
        internal class SmartCardSigner : ISigner
        {
            /// <summary>
            /// Standard Win32 error numbers that BuildHashObject returns for failures it detects
            /// itself rather than through GetLastError.
            /// </summary>
            private const int ERROR_BAD_LENGTH = 24;
            private const int ERROR_BAD_ARGUMENTS = 160;
            private const int ERROR_INTERNAL_ERROR = 1359;

            /// <summary>
            /// The message collected so far. It is null after Reset, and grows on each Update or
            /// BlockUpdate.
            /// </summary>
            private byte[] _input;
            private SmartCardSignerFactory _parent;
            /// <summary>
            /// Class Constructor
            /// </summary>
            /// <param name="parent">Parent which uses this class </param>
            /// <exception cref="ArgumentException"></exception>
            public SmartCardSigner(SmartCardSignerFactory parent)
            {
                // The parent supplies the reader, certificate, PIN and hash name read in
                // GenerateSignature.
                if (parent == null)
                {
                    throw new ArgumentException("Smart Card Signer Factory argument is invalid");
                }
                this._parent = parent;
            }
            /// <summary>
            /// The algorithm name is not available and throws NotSupportedException.
            /// </summary>
            string ISigner.AlgorithmName
            {
                get { throw new NotSupportedException(); }
            }
            /// <summary>
            /// Updates the internal hash with the provided data
            /// </summary>
            /// <param name="input"></param>
            /// <param name="inOff"></param>
            /// <param name="length"></param>
            public void BlockUpdate(byte[] input, int inOff, int length)
            {
                // Copies input[inOff .. inOff+length) onto a new, larger array, so each call
                // copies the whole buffer again. Example: a 3-byte buffer plus input of 10 bytes
                // with inOff 2 and length 4 gives 7 bytes, ending with input[2..5]. Take stops at
                // the array end instead of throwing.
                this._input = (this._input ?? new byte[0]).Concat(input.Skip(inOff).Take(length)).ToArray();
            }

            /// <summary>
            /// Generates a signature for the message that has been buffered up so far by the Update function.
            /// </summary>
            /// <returns></returns>
            /// <exception cref="SCBCPKCS7Exception"></exception>
            public byte[] GenerateSignature()
            {
                // Steps run in a fixed order: map the hash, hash the buffer, find the key
                // container, open it, set the PIN, load the digest, size and create the signature,
                // reverse it, record the digest. Any failure throws an SCBCPKCS7Exception, and the
                // finally block frees the handles.
                byte[] retVal = null;
                SCBCPKCS7HashDetails tempHashDetails = null;
                IntPtr pHash = IntPtr.Zero;
                IntPtr hProv = IntPtr.Zero;
                int hResult = 0;
                
                try
                {
                    // An unsupported name makes the lookup return false, which is reported as
                    // HASH_ALGORITHM_DETAILS_FAILED.
                    if(this.GetHashAlgorithmObjectNameAndOID(this._parent.HashingAlgorithm, out tempHashDetails) == false)
                    {
                        throw new SCBCPKCS7Exception("GetHashAlgorithmObject failed", SCBCPKCS7ReturnCode.HASH_ALGORITHM_DETAILS_FAILED);
                    }

                    // The card never sees the message; only this precomputed digest is signed. If
                    // no bytes were fed, _input is null, ComputeHash throws, and the failure is
                    // wrapped with the EXCEPTION code.
                    byte[] tempHashBuffer = tempHashDetails.Algorithm.ComputeHash(this._input);

                    //Can only retreive the container name and key spec info from the x509_certificate_2
                    //Not directly available from the crypt_cert_info.SubjectPublicKeyInfo structure
                    //therefore it is read from the certificate's key provider info
                    CommonReturnCode result;
                    // Only pwszContainerName and dwKeySpec are used from the provider info: the
                    // first for the container path and the second for CryptSignHash.
                    result = CryptoAPI.GetKeyProvInfoFromX509Certificate2(this._parent.Certificate, out CRYPT_KEY_PROV_INFO tempKeyProvInfo);
                    if (result != CommonReturnCode.SUCCESS)
                    {
                        throw new SCBCPKCS7Exception("GetKeyContainerNameFromX509Certificate2 failed. Error Code: " + result.ToStringValue(), SCBCPKCS7ReturnCode.KEY_CONTAINER_DISCOVERY_FAILURE);
                    }

                    //now aquire the container
                    // Create the Container specifier to get to the private key
                    //hReader should be in the format "\\\\.\\cardReaderName"
                    string tempKeyContainerName = @"\\.\" + this._parent.ReaderName + @"\" + Marshal.PtrToStringAuto(tempKeyProvInfo.pwszContainerName);
                    // Example: reader "Reader 0" and container "abc" give "\\.\Reader 0\abc".
                    // CRYPT_SILENT stops the provider from showing any prompt, so the PIN must
                    // come from PP_KEYEXCHANGE_PIN below.
                    if (!CryptoAPI.CryptAcquireContext(ref hProv, tempKeyContainerName, CryptProviders.MS_SCARD_PROV, CRYPT_PROVIDER_TYPES.PROV_RSA_FULL, CRYPT_CTX_FLAGS.CRYPT_SILENT))
                    {
                        throw new SCBCPKCS7Exception("CryptAcquireContext failed for '" + tempKeyContainerName + "'. Error Code " + TaltaRen.Utilities.GetLastErrorMessage(TaltaRen.Utilities.GetLastError()),
                                                    SCBCPKCS7ReturnCode.SMARTCARD_ACCESS_FAILURE);
                    }
                    //get the pin from the secure string and convert it into a string
                    String tempPinString = null;
                    // The PIN is copied to a BSTR only long enough to make a managed string, and
                    // the BSTR is freed right after. The string is then sent as ASCII bytes, so
                    // any non-ASCII character is sent as '?'.
                    IntPtr ptr = Marshal.SecureStringToBSTR(this._parent.Pin);

                    try
                    {
                        tempPinString = Marshal.PtrToStringBSTR(ptr);
                    }
                    finally
                    {
                        Marshal.FreeBSTR(ptr);
                    }
                    
                    //verify the pin
                    if (!CryptoAPI.CryptSetProvParam(hProv, CRYPT_PARAM.PP_KEYEXCHANGE_PIN, Encoding.ASCII.GetBytes(tempPinString), 0))
                    {
                        // PIN failures are split into three card states; any other error is
                        // reported as SMARTCARD_ACCESS_FAILURE.
                        SCBCPKCS7ReturnCode tempRetCode = SCBCPKCS7ReturnCode.SMARTCARD_ACCESS_FAILURE;
                        // The error is read once so that the comparisons and the message use the
                        // same value, even if later calls change the thread's last error.
                        int tempErrorCode = TaltaRen.Utilities.GetLastError();

                        // The SCPinState values exceed int.MaxValue, so the unchecked cast wraps
                        // them to the negative int form that GetLastError yields.
                        if (tempErrorCode == unchecked((int)SCPinState.SECURITY_VIOLATION))
                        {
                            tempRetCode = SCBCPKCS7ReturnCode.SECURITY_VIOLATION;
                        }
                        else if (tempErrorCode == unchecked((int)SCPinState.INVALID_PIN))
                        {
                            tempRetCode = SCBCPKCS7ReturnCode.INVALID_PIN;
                        }
                        else if (tempErrorCode == unchecked((int)SCPinState.SMART_CARD_LOCKED))
                        {
                            tempRetCode = SCBCPKCS7ReturnCode.SMART_CARD_LOCKED;
                        }
                        throw new SCBCPKCS7Exception("CryptSetProvParam failed. Error Code " + TaltaRen.Utilities.GetLastErrorMessage(tempErrorCode),
                                                    tempRetCode);

                    }

                    // A result of 0 means success with pHash set. Any other value is an error
                    // code, with pHash left at Zero.
                    if ((hResult = this.BuildHashObject(hProv, tempHashDetails.AlgorithmIdentifier, tempHashBuffer, out pHash)) != 0)
                    {
                         throw new SCBCPKCS7Exception("CryptAcquireContext failed. Error Code " + TaltaRen.Utilities.GetLastErrorMessage(hResult),
                                                    SCBCPKCS7ReturnCode.HASH_OBJ_FAILED);
                    }

                    // The first call passes a null buffer only to learn the signature length. The
                    // second call fills a buffer of that size.
                    uint tempSignatureLength = 0;
                    if (!CryptoAPI.CryptSignHash(pHash, tempKeyProvInfo.dwKeySpec, string.Empty, 0, null, ref tempSignatureLength))
                    {
                        throw new SCBCPKCS7Exception("CryptSignHash failed. Error Code " + TaltaRen.Utilities.GetLastErrorMessage(TaltaRen.Utilities.GetLastError()),
                                                    SCBCPKCS7ReturnCode.CRYPT_SIGN_FAILED);

                    }
                    //otherwise continue
                    retVal = new byte[tempSignatureLength];
                    // tempSignatureLength may be lowered by this call, but retVal keeps the size
                    // from the first call.
                    if (!CryptoAPI.CryptSignHash(pHash, tempKeyProvInfo.dwKeySpec, string.Empty, 0, retVal, ref tempSignatureLength))
                    {
                        throw new SCBCPKCS7Exception("CryptSignHash failed. Error Code " + TaltaRen.Utilities.GetLastErrorMessage(TaltaRen.Utilities.GetLastError()),
                                                    SCBCPKCS7ReturnCode.CRYPT_SIGN_FAILED);

                    }
                    //The order of the bytes returned from the smart card are in little endian order and therefore need to be converted to big endian order
                    Array.Reverse(retVal);
                    
                    
                    // The digest is published only after every step has succeeded.
                    this._parent.MessageDigest = tempHashBuffer;
                }
                catch (Exception ex)
                {
                    // Exceptions of other types are wrapped with EXCEPTION, while an
                    // SCBCPKCS7Exception is rethrown with its own code. The exact type check means
                    // a subclass would also be wrapped.
                    retVal = null;
                    this._parent.MessageDigest = null;

                    LogManager.GetCurrentClassLogger().Error(ex.Message);
                    if (ex.GetType() != typeof(SCBCPKCS7Exception))
                    {
                        throw new SCBCPKCS7Exception(ex.Message, SCBCPKCS7ReturnCode.EXCEPTION);
                    }
                    else
                    {
                        throw;
                    }
                }
                finally
                {
                    // The hash is destroyed before its context is released, on both success and
                    // failure.
                    if (pHash != IntPtr.Zero)
                    {
                        CryptoAPI.CryptDestroyHash(pHash);
                    }
                    if (hProv != IntPtr.Zero)
                    {
                        CryptoAPI.CryptReleaseContext(hProv, 0);
                    }
                }
                // Reached only on success, because every failure path throws.
                return retVal;

            }


            /// <summary>
            /// Maps a hash name to a .NET hash, its OID text and its CryptoAPI algorithm id. It
            /// reports failure through false and a null out value rather than by throwing. Besides
            /// the four SHA names, it also accepts "MD5".
            /// </summary>
            private bool GetHashAlgorithmObjectNameAndOID(string hashAlgorithmName, out SCBCPKCS7HashDetails outHashDetails)
            {
                bool retVal = false;
                HashAlgorithm tempHashAlgorithm = null;
                HashAlgorithmName tempHashAlgorithmName = default;
                string tempHashOID = string.Empty;
                CRYPT_ALG_IDENTIFIER tempHashAlgorithmIdentifier = 0;

                try
                {
                    if (string.IsNullOrWhiteSpace(hashAlgorithmName) == true)
                    {
                        throw new Exception("hash Algorithm is invalid");
                    }
                    tempHashAlgorithmName = default;
                    //Create the hash provider
                    if (hashAlgorithmName == "MD5")
                    {
                        tempHashAlgorithm = MD5.Create();
                        tempHashOID = "1.2.840.113549.2.5";
                        tempHashAlgorithmName = HashAlgorithmName.MD5;
                        tempHashAlgorithmIdentifier = CRYPT_ALG_IDENTIFIER.CALG_MD5;
                    }
                    else if (hashAlgorithmName == "SHA1" || hashAlgorithmName == "SHA-1")
                    {
                        tempHashAlgorithm = SHA1.Create();
                        tempHashOID = "1.3.14.3.2.26";
                        tempHashAlgorithmName = HashAlgorithmName.SHA1;
                        tempHashAlgorithmIdentifier = CRYPT_ALG_IDENTIFIER.CALG_SHA;
                    }
                    else if (hashAlgorithmName == "SHA256" || hashAlgorithmName == "SHA-256")
                    {
                        tempHashAlgorithm = SHA256.Create();
                        tempHashOID = "2.16.840.1.101.3.4.2.1";
                        tempHashAlgorithmName = HashAlgorithmName.SHA256;
                        tempHashAlgorithmIdentifier = CRYPT_ALG_IDENTIFIER.CALG_SHA_256;
                    }
                    else if (hashAlgorithmName == "SHA384" || hashAlgorithmName == "SHA-384")
                    {
                        tempHashAlgorithm = SHA384.Create();
                        tempHashOID = "2.16.840.1.101.3.4.2.2";
                        tempHashAlgorithmName = HashAlgorithmName.SHA384;
                        tempHashAlgorithmIdentifier = CRYPT_ALG_IDENTIFIER.CALG_SHA_384;
                    }
                    else if (hashAlgorithmName == "SHA512" || hashAlgorithmName == "SHA-512")
                    {
                        tempHashAlgorithm = SHA512.Create();
                        tempHashOID = "2.16.840.1.101.3.4.2.3";
                        tempHashAlgorithmName = HashAlgorithmName.SHA512;
                        tempHashAlgorithmIdentifier = CRYPT_ALG_IDENTIFIER.CALG_SHA_512;
                    }
                    else
                    {
                        throw new ArgumentException("Unsupported hash algorithm");
                    }
                    // Reached only when one of the branches matched.
                    retVal = true;
                }
                catch (Exception ex)
                {
                    retVal =false;
                    LogManager.GetCurrentClassLogger().Error( "Exception Occurred: " + ex.Message);
                }
                finally
                {
                    // The out value is assigned in finally, so it is set on both paths before the
                    // return.
                    if (retVal == true)
                    {
                        outHashDetails = new SCBCPKCS7HashDetails()
                        {
                            Algorithm = tempHashAlgorithm,
                            AlgorithmName = tempHashAlgorithmName,
                            OID = tempHashOID,
                            AlgorithmIdentifier = tempHashAlgorithmIdentifier,
                        };
                    }
                    else
                    {
                        outHashDetails = null;
                    }

                }
                return retVal;
            }

            /// <summary>
            /// Builds a CryptoAPI hash object that holds a digest computed elsewhere, so
            /// CryptSignHash signs that digest without hashing again. It returns 0 with the handle
            /// on success, or an error code with a Zero handle. The caller owns the handle and must
            /// destroy it.
            /// </summary>
            private int BuildHashObject(IntPtr hProv, CRYPT_ALG_IDENTIFIER hashAlgorithm, byte[] hash, out IntPtr outHashPtr)
            {
                outHashPtr = IntPtr.Zero;
                int retVal = 0;
                IntPtr tempHashPtr = IntPtr.Zero;
                uint tempHashSize = 0;
                // 4, the byte size of a uint, which is the buffer length HP_HASHSIZE writes into.
                uint tempLength = (uint)Marshal.SizeOf(tempHashSize);
                try
                {
                    if (hProv == IntPtr.Zero)
                    {
                        retVal = ERROR_BAD_ARGUMENTS;
                        throw new ArgumentException("hProv argument is invalid");
                    }

                    if (hash == null)
                    {
                        retVal = ERROR_BAD_ARGUMENTS;
                        throw new ArgumentException("hash argument is invalid");
                    }

                    if (!CryptoAPI.CryptCreateHash(hProv, (uint)hashAlgorithm, IntPtr.Zero, 0, ref tempHashPtr))
                    {
                        retVal = TaltaRen.Utilities.GetLastError();
                        throw new ApplicationException("CryptCreateHash failed");
                    }
                    // A 4-byte buffer that receives the hash size the object expects.
                    byte[] hashSize = BitConverter.GetBytes(tempHashSize);
                    if (!CryptoAPI.CryptGetHashParam(tempHashPtr, CRYPT_HASH_PARAMETER.HP_HASHSIZE, hashSize, ref tempLength, 0))
                    {
                        retVal = TaltaRen.Utilities.GetLastError();
                        throw new ApplicationException("CryptCreateHash failed");
                    }

                    tempHashSize = BitConverter.ToUInt32(hashSize, 0);
                    // Example: for SHA-256 the object reports 32 and the managed digest is 32
                    // bytes, so the check passes. Pairing a digest with the wrong CALG gives
                    // ERROR_BAD_LENGTH.
                    if (tempHashSize != hash.Length)
                    {
                        retVal = ERROR_BAD_LENGTH;
                        throw new ApplicationException("The Hash Object data store size and the Hash data size do not match");
                    }

                    if (!CryptoAPI.CryptSetHashParam(tempHashPtr, CRYPT_HASH_PARAMETER.HP_HASHVAL, hash, 0))
                    {
                        retVal = TaltaRen.Utilities.GetLastError();
                        throw new ApplicationException("The Hash Object data store size and the Hash data size do not match");
                    }

                    //everything is ok at this point.
                }

                catch (Exception ex)
                {
                    //if we had a problem destroy the hash object.
                    if (tempHashPtr != IntPtr.Zero)
                    {
                        // A half-built object is destroyed here, so the caller never receives a
                        // handle it must clean up after a failure.
                        CryptoAPI.CryptDestroyHash(tempHashPtr);
                        tempHashPtr = IntPtr.Zero;
                    }

                    // Forces a nonzero result so the caller treats this as a failure, even when
                    // the last error read as 0.
                    if (retVal == 0)
                    {
                        retVal = ERROR_INTERNAL_ERROR;
                    }
                    LogManager.GetCurrentClassLogger().Error("Exception Occurred: " + ex.Message);
                }
                finally
                {
                    // Assigned in finally: the live handle on success, Zero after cleanup on
                    // failure.
                    outHashPtr = tempHashPtr;
                }

                return retVal;
            }

            /// <summary>
            /// Initialises the signer for signature generation or signature verification.
            /// </summary>
            /// <param name="forSigning">
            /// If true the signer is initialised for signature generation, false otherwise.
            /// </param>
            /// <param name="parameters">Not used.</param>
            public void Init(bool forSigning, ICipherParameters parameters)
            {
                // Both arguments are ignored; the only effect is an empty buffer.
                Reset();
            }

            /// <summary>
            /// Resets/clears the internal state of the signer.
            /// </summary>
            public void Reset()
            {
                // Dropping the buffer means the next signature covers only bytes fed after this
                // call.
                this._input = null;
            }

            /// <summary>
            /// Updates the internal hash with the provided byte.
            /// </summary>
            /// <param name="input">Array element to update the hash.</param>
            public void Update(byte input)
            {
                // Appends one byte by copying the whole buffer into a new array.
                this._input = (this._input ?? new byte[0]).Concat(new[] { input }).ToArray();
            }

            /// <summary>
            /// Verifies the passed signature for correctness.
            /// </summary>
            /// <param name="signature">Signature to verify.</param>
            /// <returns>Always false, verification is not supported.</returns>
            public bool VerifySignature(byte[] signature)
            {
                // Verification is not supported, so every signature is reported invalid.
                return false;
            }
            #region ISigner Members

            /// <summary>
            /// No maximum size is reported; asking for one always throws.
            /// </summary>
            public int GetMaxSignatureSize()
            {
                throw new System.NotSupportedException();
            }

            #endregion

        }
    }
}

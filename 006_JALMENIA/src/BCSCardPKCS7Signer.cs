using NLog;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Utilities.Collections;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security;

namespace JALMENIA
{
    public class BCSCardPKCS7Signer
    {
        /// <summary>
        /// Class Constructor
        /// </summary>
        public BCSCardPKCS7Signer()
        {
            this.ReaderName = string.Empty;
            this.Pin = null;
            this.Detatched = false;
        }

        /// <summary>
        /// Utility Class Constructo
        /// </summary>
        /// <param name="readerName"></param>
        /// <param name="certificate"></param>
        /// <param name="pin"></param>
        public BCSCardPKCS7Signer(string readerName, X509Certificate2 certificate, SecureString pin)
        {            
            if(string.IsNullOrWhiteSpace(readerName))
            {
                throw new ArgumentException(SCardBCPKCS7.INVALID_ARG_READERNAME);
            }

            if(certificate == null)
            {
                throw new ArgumentException(SCardBCPKCS7.INVALID_ARG_CERTIFICATE);
            }

            if(pin == null)
            {
                throw new ArgumentException(SCardBCPKCS7.INVALID_ARG_PIN);
            }

            this.ReaderName = readerName;
            this.Certificate = certificate;
            this.Pin = pin;
            this.Detatched = false;
        }

        /// <summary>
        /// Utility Class Constructor
        /// </summary>
        /// <param name="readerName"></param>
        /// <param name="certificate"></param>
        /// <param name="pin"></param>
        /// <param name="detatched"></param>
        public BCSCardPKCS7Signer(string readerName, X509Certificate2 certificate, SecureString pin, bool detatched)
        {
            if (string.IsNullOrWhiteSpace(readerName))
            {
                throw new ArgumentException(SCardBCPKCS7.INVALID_ARG_READERNAME);
            }

            if (certificate == null)
            {
                throw new ArgumentException(SCardBCPKCS7.INVALID_ARG_CERTIFICATE);
            }

            if (pin == null)
            {
                throw new ArgumentException(SCardBCPKCS7.INVALID_ARG_PIN);
            }

            this.ReaderName = readerName;
            this.Certificate = certificate;
            this.Pin = pin;
            this.Detatched = detatched;
        }

        /// <summary>
        /// Gets or sets the Name of the Reader
        /// </summary>
        public string ReaderName { get; set; }
        /// <summary>
        /// Gets or Sets a Value indicating if a detached signature should be created
        /// </summary>
        public bool Detatched { get; set; }

        /// <summary>
        /// Gets or sets the X509Certificate used for Signing
        /// </summary>
        public X509Certificate2 Certificate { get; set; }

        /// <summary>
        /// Gets or Secures the Pin for the smart card
        /// </summary>
        public SecureString Pin { get; set; }

        /// <summary>
        /// Computes the hash of a given message block and then computes the digital signature
        /// </summary>
        /// <param name="message">Message to be signed</param>
        /// <param name="hashAlgorithm">Hash algorithm to be used</param>
        /// <param name="directSignature">Flag indicating if we are doing a direct signature. this should always be true for a detached signature</param>
        /// <returns></returns>
        public SCBCPKCS7Response ComputeHashAndRawSignature(byte[] message, string hashAlgorithm, bool directSignature = false)
        {
            SCBCPKCS7Response response = null;
            try
            {
                //create the bc CmsSignedDataGenerator
                CmsSignedDataGenerator cmsGenerator = new CmsSignedDataGenerator();
                //setup the SignerInfo, to be used in the CmsSignedDataGenerator class
                SignerInfoGeneratorBuilder signerInfoGeneratorBuilder = new SignerInfoGeneratorBuilder();
                //a direct signature disables the default signed attributes
                signerInfoGeneratorBuilder.SetDirectSignature(directSignature);
                //get the bouncy castle certificate
                Org.BouncyCastle.X509.X509Certificate bcCertificate = Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(this.Certificate);
                SmartCardSignerFactory signatureFactory = new SmartCardSignerFactory(this.ReaderName, this.Certificate, this.Pin, hashAlgorithm);
                //get the bc SignerInfoGenerator from the builder
                SignerInfoGenerator signerInfoGenerator = signerInfoGeneratorBuilder.Build(signatureFactory, bcCertificate);
                //add the signer to the CmsSignedDataGenerator
                cmsGenerator.AddSignerInfoGenerator(signerInfoGenerator);
                //create the cert collection for the CmsSignedData class
                IStore<Org.BouncyCastle.X509.X509Certificate> certs = CollectionUtilities.CreateStore(new System.Collections.Generic.List<Org.BouncyCastle.X509.X509Certificate> { bcCertificate });
                cmsGenerator.AddCertificates(certs);
                //generate the pkcs #7 container from the provided messageBlock
                CmsProcessableByteArray messageBlock = new CmsProcessableByteArray(message);
                byte[] result = cmsGenerator.Generate(messageBlock, !this.Detatched).GetEncoded();
                //generate the response
                response = new SCBCPKCS7Response
                {
                    Base64PKCS7 = string.Empty,
                    PKCS7 = result,
                    Message = "Success",
                    ReturnValue = SCBCPKCS7ReturnCode.SUCCESS
                };
            }
            catch (Exception ex)
            {
                //create the response if it is not already created.
                if (response == null)
                {
                    response = new SCBCPKCS7Response();
                }
                //set the return code
                if (ex.GetType() == typeof(SCBCPKCS7Exception))
                {
                    response.ReturnValue = ((SCBCPKCS7Exception)ex).ReturnCode;
                }
                else
                {
                    response.ReturnValue = SCBCPKCS7ReturnCode.EXCEPTION;
                }
                //set the error message
                response.Message = ex.Message;

                LogManager.GetCurrentClassLogger().Error(string.Format(SCardBCPKCS7.EXCEPTION_OCCURRED_DETAILS, ex.Message));
            }

            return response;
        }

        /// <summary>
        /// Computes the hash of a given message block, then computes the signature and finally 
        /// creates a Base64 encoded PKCS#7
        /// </summary>
        /// <param name="message">Message to be signed</param>
        /// <param name="hashAlgorithm">Hash algorithm to be used</param>
        /// <param name="directSignature">Flag indicating if we are doing a direct signature. this should always be true for a detached signature</param>
        /// <param name="formatOptions">Base64 Encoding Formating options. default = None(CR-LF every 76 chars)</param>
        /// <returns></returns>
        public SCBCPKCS7Response ComputeHashAndBase64Signature(byte[] message, string hashAlgorithm, bool directSignature = false, Base64FormattingOptions formatOptions = Base64FormattingOptions.None)
        {
            SCBCPKCS7Response response = null;
            try
            {
                //generate the signature
                response = ComputeHashAndRawSignature(message, hashAlgorithm, directSignature);

                if(response == null || response.ReturnValue != SCBCPKCS7ReturnCode.SUCCESS)
                {
                    throw new ApplicationException("ComputeHashAndRawSignature failed");
                }

                response.Base64PKCS7 = Convert.ToBase64String(response.PKCS7, formatOptions);

            }
            catch (Exception ex)
            {
                //create the response if it is not already created.
                if (response == null)
                {
                    response = new SCBCPKCS7Response();
                }
                //set the return code
                if (ex.GetType() == typeof(SCBCPKCS7Exception))
                {
                    response.ReturnValue = ((SCBCPKCS7Exception)ex).ReturnCode;
                }
                else if(response.ReturnValue == SCBCPKCS7ReturnCode.SUCCESS)
                {
                    response.ReturnValue = SCBCPKCS7ReturnCode.EXCEPTION;
                }
                //set the error message, if it has not already been set
                if (string.IsNullOrWhiteSpace(response.Message))
                {
                    response.Message = ex.Message;
                }

                LogManager.GetCurrentClassLogger().Error(string.Format(SCardBCPKCS7.EXCEPTION_OCCURRED_DETAILS, ex.Message));

            }

            return response;
        }
    }

}

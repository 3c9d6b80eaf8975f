using System;
using TaltaRen;

namespace JALMENIA
{
    /// <summary>
    /// Return codes for the SCBCPKCS7 class
    /// </summary>
    public enum SCBCPKCS7ReturnCode : int
    {
        /// <summary>
        /// Operation was successful
        /// </summary>
        [StringValue("Operation completed successfully")]
        SUCCESS                             = 0,
        /// <summary>
        /// Invalid arguments supplied
        /// </summary>
        [StringValue("One or more invalid arguments is invalid")]
        INVALID_ARGUMENT                    = 1,
        /// <summary>
        /// Failed to discover the Key Container
        /// </summary>
        [StringValue("Failed to discover the Key Container Name")]
        KEY_CONTAINER_DISCOVERY_FAILURE     = 2,
        /// <summary>
        /// Invalid Certificate
        /// </summary>
        [StringValue("Invalid certificate")]
        INVALID_CERTIFICATE                 = 3,
        /// <summary>
        /// An internal error has occurred
        /// </summary>
        [StringValue("An internal error occurred")]
        INTERNAL_ERROR                      = 4,
        /// <summary>
        /// Invalid pin
        /// </summary>
        [StringValue("Wrong Smart Card pin number")]
        SECURITY_VIOLATION                  = 5,
        /// <summary>
        /// Invalid pin
        /// </summary>
        [StringValue("Wrong Smart Card pin number")]
        INVALID_PIN                         = 6,
        /// <summary>
        /// Smart Card is locked
        /// </summary>
        [StringValue("Smart Card Locked")]
        SMART_CARD_LOCKED                   = 7,
        /// <summary>
        /// Hash Algorithm Details have failed
        /// </summary>
        [StringValue("Failed to retreive hash algorithm details")]
        HASH_ALGORITHM_DETAILS_FAILED       = 8,
        /// <summary>
        /// Unsupported or invalid Hash algorithm provided
        /// </summary>
        [StringValue("Invalid hash algorithm")]
        HASH_INVALID                        = 9,
        /// <summary>
        /// Access to the Smart Card failed
        /// </summary>
        [StringValue("Failed to access the Smart Card")]
        SMARTCARD_ACCESS_FAILURE            = 10,
        /// <summary>
        /// An exception has occurred
        /// </summary>
        [StringValue("An exception has occurred")]
        EXCEPTION                           = 11,
        /// <summary>
        /// Hash Object has failed
        /// </summary>
        [StringValue("Failed to construct hash object")]
        HASH_OBJ_FAILED                     = 12,
        /// <summary>
        /// Crypt Signing has failed
        /// </summary>
        [StringValue("Cryptographic Signing operation failed")]
        CRYPT_SIGN_FAILED                   = 13,
        /// <summary>
        /// The Return code has not been set
        /// </summary>
        [StringValue("The return code has not been set. Result status unknown")]
        RETURN_CODE_NOT_SET                 = 20,
        [StringValue("Maximum value")]
        MAX_VALUES                          = 21,
        /// <summary>
        /// Unsupported return code
        /// </summary>
        [StringValue("The supplied value is not a SCBCPKCS7 return code")]
        UNSUPPORTED_RETURN_CODE             = 22,
    }
    }

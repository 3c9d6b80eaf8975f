/*
 * Exception that signals a certificate store could not be unlocked. It adds no data of its own;
 * each constructor passes its arguments to Exception. It supplies the message, message-with-inner
 * and empty constructors that callers expect. It also supplies the protected serialization
 * constructor used when an instance is deserialized.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace GARRADEX.ICardServiceProvider
{
    /// <summary>
    /// Together with the protected SerializationInfo constructor, this attribute lets instances be
    /// serialized with the standard runtime formatters, for example when crossing an application
    /// domain boundary.
    /// </summary>
    [Serializable]
    public class UnlockCertificateStoreFailureException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnlockCertificateStoreFailureException" /> class.
        /// </summary>
        public UnlockCertificateStoreFailureException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnlockCertificateStoreFailureException" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public UnlockCertificateStoreFailureException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnlockCertificateStoreFailureException" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="inner">The inner.</param>
        public UnlockCertificateStoreFailureException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnlockCertificateStoreFailureException" /> class.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo" /> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext" /> that contains contextual information about the source or destination.</param>
        protected UnlockCertificateStoreFailureException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }
}

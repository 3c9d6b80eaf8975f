/*
 * Declares a serializable exception whose constructors only forward their arguments to
 * System.Exception, adding no state of its own.
 */
using System;
using System.Runtime.Serialization;
namespace GARRADEX.SpineClient
{
	[Serializable]
	public class UnlockCertificateStoreFailureException : Exception
	{
		public UnlockCertificateStoreFailureException()
		{
		}
		public UnlockCertificateStoreFailureException(string message) : base(message)
		{
		}
		public UnlockCertificateStoreFailureException(string message, Exception inner) : base(message, inner)
		{
		}
		/// <summary>
		/// Used when deserializing; the class adds no fields, so the base constructor restores
		/// everything.
		/// </summary>
		protected UnlockCertificateStoreFailureException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}

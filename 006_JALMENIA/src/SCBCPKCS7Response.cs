/*
 * A plain result holder whose defaults mean no outcome has been recorded yet.
 */
namespace JALMENIA
{
    /// <summary>
    /// ReturnValue starts as UNSUPPORTED_RETURN_CODE until a caller sets SUCCESS or an error.
    /// </summary>
    public class SCBCPKCS7Response
    {
        public byte[] PKCS7;
        public string Base64PKCS7 = string.Empty;
        public string Message = string.Empty;
        public SCBCPKCS7ReturnCode ReturnValue = SCBCPKCS7ReturnCode.UNSUPPORTED_RETURN_CODE;
    }
}

/*
 * Result shape of ticket server calls: a numeric value and a ResultCode.
 */
namespace GARRADEX.TicketAPI
{
    public class ApiResult
    {
        public int ReturnValue { get; set; }
        public ResultCode ResultCode { get; set; }
    }
}

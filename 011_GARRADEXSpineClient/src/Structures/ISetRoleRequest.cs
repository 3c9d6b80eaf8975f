/*
 * Gives a set-role request's whole content as one read-only string.
 */
namespace GARRADEX.SpineClient.Structures
{
    public interface ISetRoleRequest
    {
        string Request { get; }
    }
}

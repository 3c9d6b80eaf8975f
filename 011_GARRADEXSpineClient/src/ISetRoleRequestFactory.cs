/*
 * Creates the set-role request that SpineConnection.SetRole posts to the server.
 */
namespace GARRADEX.SpineClient
{
    using GARRADEX.SpineClient.Structures;

    public interface ISetRoleRequestFactory
    {
        ISetRoleRequest Create(string url, byte[] token, string selectedRoleId, string ssbMode);
    }
}

/*
 * Default factory: each call builds a new SetRoleRequest from exactly the arguments given, without
 * checking them.
 */
namespace GARRADEX.SpineClient
{
    using GARRADEX.SpineClient.Structures;

    public class SetRoleRequestFactory : ISetRoleRequestFactory
    {
        public ISetRoleRequest Create(string url, byte[] token, string selectedRoleId, string ssbMode)
        {
            return new SetRoleRequest(url, token, selectedRoleId, ssbMode);
        }
    }
}

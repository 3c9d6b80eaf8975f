/*
 * Chooses whether securing the screen locks the session or logs out.
 */
namespace GARRADEX.NeoIdentityAgent
{
    internal enum SecureScreenOption
    {
        Lock = 0,
        Logout = 1
    }
}

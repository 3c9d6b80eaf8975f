/*
 * Two choices for card removal: lock the screen, or log out.
 */
namespace Core
{
    public enum CardRemovalOption
    {
        LockScreen,
        LogOut
    }
}

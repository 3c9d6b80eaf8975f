/*
 * Contract for role selection: start, select a role or cancel the change, show or hide the
 * keyboard, and ask whether the role form is visible.
 */
namespace GARRADEX.NeoCrossCutter.Observers
{
    public interface IRoleObserver
    {
        void Start();
        void CancelRoleChange();
        void RoleSelected();
        void ShowKeyboard();
        bool IsRoleFormVisible();
        void HideKeyboard();
    }
}

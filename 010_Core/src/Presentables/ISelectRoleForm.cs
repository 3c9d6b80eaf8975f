using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoCrossCutter.Observers;

namespace Core.Presentables
{
    /// <summary>
    /// The role list. UpdateRoleList fills it and shows the form.
    /// </summary>
    public interface ISelectRoleForm : IPresentable
    {
        void AttachPresenter(IRoleObserver presenter);
        void UpdateRoleList(IJobRole[] roles);
        IJobRole SelectedRole { get; }
    }
}

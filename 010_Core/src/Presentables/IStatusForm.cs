/*
 * Status view that only receives text: each field is a write-only string, so times and countdowns
 * arrive already formatted and none can be read back.
 */
using GARRADEX.NeoCrossCutter.Observers;

namespace Core.Presentables
{
    public interface IStatusForm : IPresentable
    {
        void AttachPresenter(IStatusObserver presenter);
        string Status { set; }
        string Username { set; }
        string Role { set; }
        string Organisation { set; }
        string LogonTime { set; }
        string ExpiryTime { set; }
        string Version { set; }
        string IdleRequiredIn { set; }
        string OneFactorRequiredIn { set; }
        string TwoFactorRequiredIn { set; }
        string SmartCardRemovedTime { set; }
    }
}

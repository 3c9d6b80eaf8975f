using GARRADEX.NeoCrossCutter.Observers;

namespace Core.Presentables
{
    /// <summary>
    /// The black cover shown while Windows locks and the desktop switches.
    /// </summary>
    public interface ICurtainForm : IPresentable
    {
        void AttachPresenter(ICurtainObserver presenter);
    }
}

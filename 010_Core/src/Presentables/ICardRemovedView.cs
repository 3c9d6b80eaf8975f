using GARRADEX.NeoCrossCutter.Observers;

namespace Core.Presentables
{
    /// <summary>
    /// The lock-or-log-out prompt on the second desktop.
    /// </summary>
    public interface ICardRemovedView : IPresentable2
    {
        void AttachPresenter(ICardRemovedObserver presenter);
        bool ShouldLockScreen { get; set; }
    }
}

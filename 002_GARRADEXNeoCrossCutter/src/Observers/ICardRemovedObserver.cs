/*
 * Extends IObserver2 with a second-desktop check, an option-selected handler and logout.
 */
namespace GARRADEX.NeoCrossCutter.Observers
{
    public interface ICardRemovedObserver : IObserver2
    {
        void CheckOnSecondDesktop();
        void OnOptionSelected();
        void Logout();
    }
}

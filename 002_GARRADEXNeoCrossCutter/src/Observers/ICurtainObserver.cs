/*
 * Extends IObserver with showing or hiding a curtain and exiting the application.
 */
namespace GARRADEX.NeoCrossCutter.Observers
{
    public interface ICurtainObserver : IObserver
    {
        void ExitTheApplication();
        void ShowCurtain();
        void HideCurtain();
    }
}

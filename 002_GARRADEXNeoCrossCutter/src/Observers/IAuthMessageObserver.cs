/*
 * Contract for reacting to OK, Yes and No clicks, plus starting and logging out.
 */
namespace GARRADEX.NeoCrossCutter.Observers
{
    public interface IAuthMessageObserver
    {
        void Start();
        void OnOKClicked();
        void OnYesClicked();
        void OnNoClicked();
        void Logout();
    }
}

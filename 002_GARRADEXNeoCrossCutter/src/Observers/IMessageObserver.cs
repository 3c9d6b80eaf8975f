/*
 * Extends IObserver with a single HideView call and no other members.
 */
namespace GARRADEX.NeoCrossCutter.Observers
{
    public interface IMessageObserver : IObserver
    {
        void HideView();
    }
}

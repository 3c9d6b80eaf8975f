/*
 * Extends IObserver with a single Close call and no other members.
 */
namespace GARRADEX.NeoCrossCutter.Observers
{
    public interface IStatusObserver : IObserver
    {
        void Close();
    }
}

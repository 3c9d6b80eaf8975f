/*
 * A separate contract with only Start, extended by the card-removed and second verification
 * observers.
 */
namespace GARRADEX.NeoCrossCutter.Observers
{
    public interface IObserver2
    {
        void Start();
    }
}

/*
 * Minimal contract with only a Start method, extended by several observer interfaces.
 */
namespace GARRADEX.NeoCrossCutter.Observers
{
    public interface IObserver
    {
        void Start();
    }
}

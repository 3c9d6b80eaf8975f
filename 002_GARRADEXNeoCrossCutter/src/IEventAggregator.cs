/*
 * Contract returning an event instance by type; T must have a parameterless constructor.
 */
namespace GARRADEX.NeoCrossCutter
{
    public interface IEventAggregator
    {
        T GetEvent<T>() where T : EventBase, new();
    }
}

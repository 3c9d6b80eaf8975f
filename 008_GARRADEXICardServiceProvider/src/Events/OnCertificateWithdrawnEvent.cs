/*
 * Event type whose payload is a string. All of its behavior is inherited from ThreadAwareEvent.
 */
namespace GARRADEX.ICardServiceProvider.Events
{
    using GARRADEX.NeoCrossCutter;
    public class OnCertificateWithdrawnEvent : ThreadAwareEvent<string>
    {
        public OnCertificateWithdrawnEvent() : base()
        {
        }
    }
}

/*
 * Event type whose payload is an ICertificateProvider. All of its behavior is inherited from
 * ThreadAwareEvent.
 */
namespace GARRADEX.ICardServiceProvider.Events
{
    using GARRADEX.NeoCrossCutter;
    public class OnCertificateIdentifiedEvent : ThreadAwareEvent<ICertificateProvider>
    {
        public OnCertificateIdentifiedEvent() : base()
        {
        }
    }
}

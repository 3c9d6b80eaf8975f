using GARRADEX.NeoCrossCutter;
using GARRADEX.SpineClient;

namespace Core
{
    public interface IApplicationContext
    {
        void LaunchUrl(string url, ConfigurationKeys lastVisitSettingsKey);
        void RedirectToUpdateApplication(ValidateResponse response, string identityAgentSystem);
    }
}

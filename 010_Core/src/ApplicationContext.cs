/*
 * Opens the web pages that the agent sends the user to: a page such as the terms of use, whose
 * visit time it records under the given setting, and the update page after a log-in that Spine
 * answered with an update request (LaunchURIPathDefault).
 */
using System;
using System.Diagnostics;
using System.Globalization;
using GARRADEX.NeoCrossCutter;
using GARRADEX.SpineClient;

namespace Core
{
    public class ApplicationContext : IApplicationContext
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        public void LaunchUrl(string url, ConfigurationKeys lastVisitSettingsKey)
        {
            if (Open(url))
            {
                ConfigReader.Instance.Set(lastVisitSettingsKey, DateTime.Now.ToString("o", CultureInfo.InvariantCulture));
            }
        }

        public void RedirectToUpdateApplication(ValidateResponse response, string identityAgentSystem)
        {
            Logger.Info("ApplicationContext - update requested for {0} (post-auth state {1}).", identityAgentSystem, response?.PostAuthStateValue);
            Open(ConfigReader.Instance.GetString(ConfigurationKeys.LaunchURIPathDefault));
        }

        private static bool Open(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                Logger.Warn("ApplicationContext - no address to open.");
                return false;
            }

            try
            {
                Process.Start(url);
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(e, "ApplicationContext - could not open {0}.", url);
                return false;
            }
        }
    }
}

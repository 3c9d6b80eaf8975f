/*
 * Loads one of four named presets of session re-verification timings into a configuration reader
 * by calling Set on the same nine keys, with all values in seconds. ConfigReader.Instance calls it
 * once with its inner DictionaryConfigReader and the ConfigTheme setting, so preset values
 * override resource defaults but not arguments or registry values. Theme names match
 * case-insensitively, and an empty or unknown name leaves every key untouched.
 */
using System;

namespace GARRADEX.NeoCrossCutter
{
    /// <summary>
    /// Static class that sets default values via ESA configuration based on a theme name
    /// Theme can be set in DefaultSettings or via registry (under ESA)
    /// For returning user application configuration values continue to use IConfigReader
    /// class that ignores theme settings. IConfigReader reads where necessary from
    /// registry under ESA
    /// </summary>
    public static class ConfigThemeInitialiser
    {
        /// <summary>
        /// Theme names accepted by InitialiseConfiguration. The comparison ignores case, so
        /// "maximum" selects MaxTheme.
        /// </summary>
        public const string DevTestTheme = "DevTest";
        public const string MinTheme = "Minimal";
        public const string MediumTheme = "Medium";
        public const string MaxTheme = "Maximum";

        /// <summary>
        /// Values are passed as boxed ints, so the reader's Set must accept integers:
        /// DictionaryConfigReader stores them as text, while ConfigReader.Set would throw. Each
        /// branch returns after its nine calls, so only one preset is ever applied.
        /// </summary>
        public static void InitialiseConfiguration(IConfigReader configReader, string themeName)
        {
            if (null == configReader)
                throw new ArgumentNullException("configReader");

            // With no theme configured, existing values and resource defaults stay as they are.
            if (string.IsNullOrEmpty(themeName))
                return;

            if (themeName.Equals(MinTheme, StringComparison.InvariantCultureIgnoreCase))
            {
                //Persistence settings
                configReader.Set(ConfigurationKeys.MobilityPersistence_TimeAllowedIdle_InSeconds, 60);
                // Sets a one-factor window of 15 * 60 = 900 seconds and a two-factor window of 60
                // * 60 = 3600 seconds. The 60-second idle limit is the shortest of the three, and
                // every preset keeps the order idle < one-factor < two-factor.
                configReader.Set(ConfigurationKeys.MobilityPersistence_TimeAllowedTillOneFactorReverify_InSeconds, 15 * 60);
                configReader.Set(ConfigurationKeys.MobilityPersistence_TimeAllowedTillTwoFactorReverify_InSeconds, 60 * 60);

                configReader.Set(ConfigurationKeys.MobilityPersistence_AdvanceNotifyTimeForIdleReverification_InSeconds, 20);
                // Each advance notice is shorter than its window: 20 s of the 60 s idle limit, 120
                // s of 900 s and 300 s of 3600 s. The other presets keep the same relation.
                configReader.Set(ConfigurationKeys.MobilityPersistence_AdvanceNotifyTimeForOneFactorReverification_InSeconds, 2 * 60);
                configReader.Set(ConfigurationKeys.MobilityPersistence_AdvanceNotifyTimeForTwoFactorReverification_InSeconds, 5 * 60);

                configReader.Set(ConfigurationKeys.MobilityPersistence_TimeBeforeTwoFactorIsDueToConvertOneFactor_InSeconds, 10 * 60);

                configReader.Set(ConfigurationKeys.MobilityPersistence_TimeToShowOneFactorReverification_InSeconds, 120);
                configReader.Set(ConfigurationKeys.MobilityPersistence_TimeToShowTwoFactorReverification_InSeconds, 240);

                return;
            }

            if (themeName.Equals(MediumTheme, StringComparison.InvariantCultureIgnoreCase))
            {
                //Persistence settings
                configReader.Set(ConfigurationKeys.MobilityPersistence_TimeAllowedIdle_InSeconds, 3 * 60);
                // Medium sets a 180 s idle limit, a 1800 s one-factor window and a two-factor
                // window of 2 * 60 * 60 = 7200 s.
                configReader.Set(ConfigurationKeys.MobilityPersistence_TimeAllowedTillOneFactorReverify_InSeconds, 30 * 60);
                configReader.Set(ConfigurationKeys.MobilityPersistence_TimeAllowedTillTwoFactorReverify_InSeconds, 2 * 60 * 60);

                configReader.Set(ConfigurationKeys.MobilityPersistence_AdvanceNotifyTimeForIdleReverification_InSeconds, 60);
                configReader.Set(ConfigurationKeys.MobilityPersistence_AdvanceNotifyTimeForOneFactorReverification_InSeconds, 3 * 60);
                configReader.Set(ConfigurationKeys.MobilityPersistence_AdvanceNotifyTimeForTwoFactorReverification_InSeconds, 10 * 60);

                configReader.Set(ConfigurationKeys.MobilityPersistence_TimeBeforeTwoFactorIsDueToConvertOneFactor_InSeconds, 15 * 60);

                configReader.Set(ConfigurationKeys.MobilityPersistence_TimeToShowOneFactorReverification_InSeconds, 240);
                configReader.Set(ConfigurationKeys.MobilityPersistence_TimeToShowTwoFactorReverification_InSeconds, 240);
                return;
            }

            if (themeName.Equals(MaxTheme, StringComparison.InvariantCultureIgnoreCase))
            {
                //Persistence settings
                configReader.Set(ConfigurationKeys.MobilityPersistence_TimeAllowedIdle_InSeconds, 5 * 60);
                configReader.Set(ConfigurationKeys.MobilityPersistence_TimeAllowedTillOneFactorReverify_InSeconds, 60 * 60);
                // Maximum sets a 300 s idle limit, a 3600 s one-factor window and a two-factor
                // window of 4 * 60 * 60 = 14400 s.
                configReader.Set(ConfigurationKeys.MobilityPersistence_TimeAllowedTillTwoFactorReverify_InSeconds, 4 * 60 * 60);

                configReader.Set(ConfigurationKeys.MobilityPersistence_AdvanceNotifyTimeForIdleReverification_InSeconds, 2 * 60);
                configReader.Set(ConfigurationKeys.MobilityPersistence_AdvanceNotifyTimeForOneFactorReverification_InSeconds, 3 * 60);
                configReader.Set(ConfigurationKeys.MobilityPersistence_AdvanceNotifyTimeForTwoFactorReverification_InSeconds, 10 * 60);

                configReader.Set(ConfigurationKeys.MobilityPersistence_TimeBeforeTwoFactorIsDueToConvertOneFactor_InSeconds, 20 * 60);

                configReader.Set(ConfigurationKeys.MobilityPersistence_TimeToShowOneFactorReverification_InSeconds, 240);
                configReader.Set(ConfigurationKeys.MobilityPersistence_TimeToShowTwoFactorReverification_InSeconds, 240);
                return;
            }

            if (themeName.Equals(DevTestTheme, StringComparison.InvariantCultureIgnoreCase))
            {
                //Persistence settings
                configReader.Set(ConfigurationKeys.MobilityPersistence_TimeAllowedIdle_InSeconds, 35);
                // DevTest keeps every window under five minutes (35 s idle, 80 s one-factor, 240 s
                // two-factor), with a flat 20 s advance notice.
                configReader.Set(ConfigurationKeys.MobilityPersistence_TimeAllowedTillOneFactorReverify_InSeconds, 80);
                configReader.Set(ConfigurationKeys.MobilityPersistence_TimeAllowedTillTwoFactorReverify_InSeconds, 240);

                configReader.Set(ConfigurationKeys.MobilityPersistence_AdvanceNotifyTimeForIdleReverification_InSeconds, 20);
                configReader.Set(ConfigurationKeys.MobilityPersistence_AdvanceNotifyTimeForOneFactorReverification_InSeconds, 20);
                configReader.Set(ConfigurationKeys.MobilityPersistence_AdvanceNotifyTimeForTwoFactorReverification_InSeconds, 20);

                configReader.Set(ConfigurationKeys.MobilityPersistence_TimeBeforeTwoFactorIsDueToConvertOneFactor_InSeconds, 30);

                configReader.Set(ConfigurationKeys.MobilityPersistence_TimeToShowOneFactorReverification_InSeconds, 30);
                configReader.Set(ConfigurationKeys.MobilityPersistence_TimeToShowTwoFactorReverification_InSeconds, 45);
                return;
            }

        }
    }
}

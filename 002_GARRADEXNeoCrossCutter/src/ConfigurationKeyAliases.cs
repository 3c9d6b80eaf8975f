/*
 * Some parts read a setting under another name than the one it is stored and documented under.
 * Canonical maps such a name to the stored one, so both names read (and write) one value.
 */
using System.Collections.Generic;

namespace GARRADEX.NeoCrossCutter
{
    /// <summary>
    /// Applies a fixed one-step map from alias keys to the keys their values are stored under.
    /// </summary>
    public static class ConfigurationKeyAliases
    {
        /// <summary>
        /// Each entry maps an alias to its stored key. No stored key here is itself an alias, so
        /// one lookup always reaches the stored key. PinBlockedUrl and SmartcardAreaBrowserUrl both
        /// map to SelfUnlockLink and so share one value. A duplicate alias would make the
        /// initializer throw on first use of the class, so each alias appears once.
        /// </summary>
        private static readonly Dictionary<ConfigurationKeys, ConfigurationKeys> aliases = new Dictionary<ConfigurationKeys, ConfigurationKeys>
        {
            { ConfigurationKeys.SecondsAllowedScreenLockBeforeLogoff, ConfigurationKeys.TimeAllowedLockedUntilLogoffInSeconds },
            { ConfigurationKeys.ReverificationApplicationIdleTimeLimit, ConfigurationKeys.MobilityPersistence_TimeAllowedIdle_InSeconds },
            { ConfigurationKeys.ReverificationMaximumPeriodBeforeOneFactor, ConfigurationKeys.MobilityPersistence_TimeAllowedTillOneFactorReverify_InSeconds },
            { ConfigurationKeys.ReverificationMaximumPeriodBeforeTwoFactor, ConfigurationKeys.MobilityPersistence_TimeAllowedTillTwoFactorReverify_InSeconds },
            { ConfigurationKeys.ReverificationAdvanceNotifyTimeIdleReverification, ConfigurationKeys.MobilityPersistence_AdvanceNotifyTimeForIdleReverification_InSeconds },
            { ConfigurationKeys.ReverificationAdvanceNotifyTimeOneFactorReverification, ConfigurationKeys.MobilityPersistence_AdvanceNotifyTimeForOneFactorReverification_InSeconds },
            { ConfigurationKeys.ReverificationAdvanceNotifyTimeTwoFactorReverification, ConfigurationKeys.MobilityPersistence_AdvanceNotifyTimeForTwoFactorReverification_InSeconds },
            { ConfigurationKeys.ReverificationTimeWhenTwoFactorIsDueToConvertOneFactor, ConfigurationKeys.MobilityPersistence_TimeBeforeTwoFactorIsDueToConvertOneFactor_InSeconds },
            { ConfigurationKeys.ReverificationTimeToShowOneFactorReverification, ConfigurationKeys.MobilityPersistence_TimeToShowOneFactorReverification_InSeconds },
            { ConfigurationKeys.ReverificationTimeToShowTwoFactorReverification, ConfigurationKeys.MobilityPersistence_TimeToShowTwoFactorReverification_InSeconds },
            { ConfigurationKeys.NotificationBubbleTimeout, ConfigurationKeys.ToolTipDurationInSeconds },
            { ConfigurationKeys.EUATermsUrl, ConfigurationKeys.TermsAndConditionsURL },
            { ConfigurationKeys.PinBlockedUrl, ConfigurationKeys.SelfUnlockLink },
            { ConfigurationKeys.SmartcardAreaBrowserUrl, ConfigurationKeys.SelfUnlockLink },
            { ConfigurationKeys.SessionLockTimeoutInSeconds, ConfigurationKeys.TimeToShowLockScreenPromptInSeconds },
            { ConfigurationKeys.EnableSmartCardDialogHook, ConfigurationKeys.RunDialogHook },
            { ConfigurationKeys.RicfGacVersion, ConfigurationKeys.GACVersion },
            { ConfigurationKeys.SigningForceUseEncipherKey, ConfigurationKeys.DropSignCertForFAService },
            { ConfigurationKeys.BrokenSpringPollTime, ConfigurationKeys.CardRemovalCheckTimeOutInSeconds },
            { ConfigurationKeys.BrokenSpringPollMilliseconds, ConfigurationKeys.CardRemovalCheckV2TimeOutInMilliseconds },
            { ConfigurationKeys.SCardSvcUnavailableRetryCount, ConfigurationKeys.SmartCardServiceUnavailableRetryCount },
            { ConfigurationKeys.DeniedSmartCardReaders, ConfigurationKeys.SmartCardReaderDeniedList },
            { ConfigurationKeys.DisableSmartCardReaderDeviceDescriptionChecks, ConfigurationKeys.SkipSupportedReaderHardwareChecks },
            { ConfigurationKeys.IsEnableRepairCards, ConfigurationKeys.CardHealingEnabled },
            { ConfigurationKeys.GemHealKey, ConfigurationKeys.GemHealKeyName32 },
            { ConfigurationKeys.GemHealKeyX64, ConfigurationKeys.GemHealKeyName64 },
            { ConfigurationKeys.GemHealValue, ConfigurationKeys.GemHealKeyValueName }
        };

        /// <summary>
        /// Returns the stored key for an alias and any other key unchanged: PinBlockedUrl gives
        /// SelfUnlockLink, and SelfUnlockLink gives itself. Because no target is an alias, applying
        /// it twice gives the same result as applying it once.
        /// </summary>
        public static ConfigurationKeys Canonical(this ConfigurationKeys configurationKey)
        {
            ConfigurationKeys canonical;
            // The map is only read after type initialization, so calls from several threads need
            // no lock.
            return aliases.TryGetValue(configurationKey, out canonical) ? canonical : configurationKey;
        }
    }
}

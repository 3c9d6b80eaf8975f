/*
 * Tests the process-wide ConfigReader and the types around it. A setting's value comes from four
 * layers, each overriding the one below: the resource default, the theme preset, the current
 * user's registry key and command-line arguments. The tests set each layer and read the value back
 * through the typed getters. Registry values are deleted in finally blocks so later tests see the
 * lower layers again. Theme presets are checked on a private DictionaryConfigReader, and Mode's
 * ranking of the persistence modes is checked through its properties and PropertyChanged.
 */
using System;
using System.ComponentModel;
using GARRADEX.NeoCrossCutter;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests.NeoCrossCutter
{
    // ConfigReader.Instance is shared by the whole process, and an argument once set stays, so
    // every test here uses keys that no other test reads.
    [CollectionDefinition("ConfigReader", DisableParallelization = true)]
    public class ConfigReaderCollection
    {
    }

    [Collection("ConfigReader")]
    public class ConfigReaderTests
    {
        /// <summary>
        /// Key under HKEY_CURRENT_USER that the reader reads and Set writes; each test deletes what
        /// it put here.
        /// </summary>
        private const string UserKey = @"Software\GARRADEX\ESA";

        [Fact]
        public void ArgumentWinsOverRegistryWhichWinsOverThemePresetWhichWinsOverDefault()
        {
            var reader = ConfigReader.Instance;
            const string name = "MobilityPersistence_AdvanceNotifyTimeForTwoFactorReverification_InSeconds";

            // Resource default 5; the default theme (Maximum) sets 600.
            Assert.Equal("5", DefaultSettings.MobilityPersistence_AdvanceNotifyTimeForTwoFactorReverification_InSeconds);
            // With no registry value or argument set, the theme preset's 600 overrides the
            // resource default of 5.
            Assert.Equal(600, reader.GetInt32(ConfigurationKeys.MobilityPersistence_AdvanceNotifyTimeForTwoFactorReverification_InSeconds));

            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(UserKey))
                {
                    key.SetValue(name, "42");
                }
                // A value in the user key now overrides the theme preset: 42 rather than 600.
                Assert.Equal(42, reader.GetInt32(ConfigurationKeys.MobilityPersistence_AdvanceNotifyTimeForTwoFactorReverification_InSeconds));
                // The name the mobility organiser reads is joined to the same setting.
                Assert.Equal(42, reader.GetInt32(ConfigurationKeys.ReverificationAdvanceNotifyTimeTwoFactorReverification));

                // Of two arguments for the same name, the first one (7) is read. An entry with no
                // '=' is skipped without an error.
                reader.SetCommandLineArguments(new[] { name + "=7", "NoEquals", name + "=8" });
                // The argument reaches the joined key too and overrides the registry's 42.
                Assert.Equal(7, reader.GetInt32(ConfigurationKeys.ReverificationAdvanceNotifyTimeTwoFactorReverification));
            }
            finally
            {
                // OpenSubKey returns null when the key is absent, hence the null-conditional call;
                // DeleteValue with false does not throw for a missing value.
                using (var key = Registry.CurrentUser.OpenSubKey(UserKey, true))
                {
                    key?.DeleteValue(name, false);
                }
            }
        }

        [Fact]
        public void SetWritesStringsAndBooleansToTheUserKeyAndRejectsOtherTypes()
        {
            var reader = ConfigReader.Instance;
            try
            {
                // Set writes the string and the boolean, and the getters then read the new values
                // back.
                reader.Set(ConfigurationKeys.LaunchAppsType, "UrlFile");
                Assert.Equal("UrlFile", reader.GetString(ConfigurationKeys.LaunchAppsType));
                reader.Set(ConfigurationKeys.CardRemovalCheck, true);
                Assert.True(reader.GetBool(ConfigurationKeys.CardRemovalCheck));
                // An int throws NotImplementedException, even for a numeric setting like a font
                // size.
                Assert.Throws<NotImplementedException>(() => reader.Set(ConfigurationKeys.TitleFontSize, 12));
            }
            finally
            {
                using (var key = Registry.CurrentUser.OpenSubKey(UserKey, true))
                {
                    key?.DeleteValue("LaunchAppsType", false);
                    key?.DeleteValue("CardRemovalCheck", false);
                }
            }
        }

        /// <summary>
        /// Each row puts the value on the command line. Text that is not a number, or a number past
        /// Int32's range such as 99999999999, reads as 0. Spaces around a number are tolerated, so
        /// " 12 " gives 12.
        /// </summary>
        [Theory]
        [InlineData(ConfigurationKeys.DesktopSwitchTries, "abc", 0)]
        [InlineData(ConfigurationKeys.DesktopSwitchTryInterval, "99999999999", 0)]
        [InlineData(ConfigurationKeys.NewAppTimerInterval, " 12 ", 12)]
        public void GetInt32TurnsBadTextIntoZero(ConfigurationKeys key, string text, int expected)
        {
            // Concatenating the enum gives its member name, e.g. "DesktopSwitchTries=abc".
            ConfigReader.Instance.SetCommandLineArguments(new[] { key + "=" + text });
            Assert.Equal(expected, ConfigReader.Instance.GetInt32(key));
        }

        [Fact]
        public void TypedGettersReadTheirOwnFormats()
        {
            var reader = ConfigReader.Instance;
            reader.SetCommandLineArguments(new[]
            {
                "IdleSleepIntervalInSeconds=-5", "IdleWaitPeriodInSeconds=90",
                "ANALYTICSENABLED=1", "UseCardReaderPolling=yes", "EnableTrainingOption=tRUE",
                "SmartCardDialogPromptTitles=Log on;Remove card\r\nPIN;;",
                "LaunchURIPathDefault=http://host/?a=b"
            });

            // -5 cannot be unsigned, so GetUInt32 gives 0.
            Assert.Equal(0u, reader.GetUInt32(ConfigurationKeys.IdleSleepIntervalInSeconds));
            // GetTimeSpan reads the number as seconds: 90 gives one and a half minutes.
            Assert.Equal(TimeSpan.FromSeconds(90), reader.GetTimeSpan(ConfigurationKeys.IdleWaitPeriodInSeconds));
            // Argument names match regardless of case ("ANALYTICSENABLED" for AnalyticsEnabled),
            // and "1" counts as true.
            Assert.True(reader.GetBool(ConfigurationKeys.AnalyticsEnabled));
            // "yes" is not read as true. "tRUE" below shows that "true" itself is matched
            // regardless of case.
            Assert.False(reader.GetBool(ConfigurationKeys.UseCardReaderPolling));
            Assert.True(reader.GetBool(ConfigurationKeys.EnableTrainingOption));
            // The list splits on ';' and on line breaks and drops empty entries, so the trailing
            // ";;" adds nothing.
            Assert.Equal(new[] { "Log on", "Remove card", "PIN" }, reader.GetStringArray(ConfigurationKeys.SmartCardDialogPromptTitles));
            // Only the first '=' separates name from value, so the '=' inside the URL stays in the
            // value.
            Assert.Equal("http://host/?a=b", reader.GetString(ConfigurationKeys.LaunchURIPathDefault));
        }

        [Fact]
        public void DefaultsCoverJoinedKeysAndListsSplitOnTheReadersSeparator()
        {
            var reader = ConfigReader.Instance;
            // DeniedSmartCardReaders is served by the SmartCardReaderDeniedList default, which
            // splits on ';' into three names.
            Assert.Equal(DefaultSettings.SmartCardReaderDeniedList.Split(';'), reader.GetStringArray(ConfigurationKeys.DeniedSmartCardReaders));
            Assert.Equal(3, DefaultSettings.SmartCardReaderDeniedList.Split(';').Length);
            Assert.Equal(7200, reader.GetInt32(ConfigurationKeys.SecondsAllowedScreenLockBeforeLogoff));
            // Only the major number, 16, of the dotted version string is compared.
            Assert.Equal(16, int.Parse(reader.GetString(ConfigurationKeys.RicfGacVersion).Split('.')[0]));
            Assert.True(reader.GetInt32(ConfigurationKeys.SecondsAllowedIdleBeforeLogoff) >= 60);
            Assert.Equal(14400, reader.GetInt32(ConfigurationKeys.ReverificationMaximumPeriodBeforeTwoFactor));
        }

        [Theory]
        [InlineData("minimal", 60, 900, 3600)]
        [InlineData("Medium", 180, 1800, 7200)]
        [InlineData("MAXIMUM", 300, 3600, 14400)]
        [InlineData("DevTest", 35, 80, 240)]
        [InlineData("Unknown", 5, 600, 3600)]
        public void ThemePresetsSetTheReverificationTimings(string theme, int idle, int oneFactor, int twoFactor)
        {
            // A fresh DictionaryConfigReader keeps the presets apart from the shared instance and
            // its arguments.
            var reader = new DictionaryConfigReader();
            // Theme names match regardless of case ("minimal", "MAXIMUM"). An unknown name gives
            // 5, 600 and 3600.
            ConfigThemeInitialiser.InitialiseConfiguration(reader, theme);

            Assert.Equal(idle, reader.GetInt32(ConfigurationKeys.ReverificationApplicationIdleTimeLimit));
            Assert.Equal(oneFactor, reader.GetInt32(ConfigurationKeys.MobilityPersistence_TimeAllowedTillOneFactorReverify_InSeconds));
            Assert.Equal(twoFactor, reader.GetInt32(ConfigurationKeys.MobilityPersistence_TimeAllowedTillTwoFactorReverify_InSeconds));
        }

        [Fact]
        public void ModeRanksMobilityOverSessionOverEnhancedOverNormal()
        {
            // A new Mode starts with session persistence on. Session persistence ranks above
            // enhanced normal and normal, so both of those read false.
            var mode = new Mode();
            Assert.True(mode.IsSessionPersistenceEnabled);
            Assert.False(mode.IsEnhancedNormalMode);
            Assert.False(mode.IsNormalMode);

            string changed = null;
            int raised = 0;
            mode.PropertyChanged += (s, e) => { changed = e.PropertyName; raised++; };
            mode.IsMobilityPersistenceEnabled = true;
            // Setting the same value a second time raises no second PropertyChanged.
            mode.IsMobilityPersistenceEnabled = true;
            Assert.Equal(1, raised);
            Assert.Equal(Mode.IsMobilityPersistenceEnabledPropertyName, changed);
            // Mobility outranks session persistence and normal mode, so both read false while it
            // is on.
            Assert.False(mode.IsSessionPersistenceEnabled);
            Assert.False(mode.IsNormalMode);

            // With mobility off, the lower modes decide again from the registry values.
            mode.IsMobilityPersistenceEnabled = false;
            // Through the registry, which the test clears again: the Core tests need these two.
            using (var key = Registry.CurrentUser.CreateSubKey(UserKey))
            {
                try
                {
                    // With session persistence off, enhanced normal mode takes over.
                    key.SetValue("SessionLockPersistence_Enabled", "False");
                    Assert.True(mode.IsEnhancedNormalMode);
                    // With enhanced normal also off ("0"), plain normal mode is what remains.
                    key.SetValue("EnhancedNormalMode", "0");
                    Assert.True(mode.IsNormalMode);
                }
                finally
                {
                    key.DeleteValue("SessionLockPersistence_Enabled", false);
                    key.DeleteValue("EnhancedNormalMode", false);
                }
            }
        }
    }
}

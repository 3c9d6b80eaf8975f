/*
 * Resolves named settings for the agent by checking, in order, command-line arguments, a machine
 * policy key, a machine software key and a current-user key, and only then an in-memory
 * DictionaryConfigReader, whose preset values sit over built-in resource defaults. The shared
 * Instance builds this chain once, reads the theme setting through it and loads the matching
 * preset into the inner dictionary. The typed getters all go through GetString and turn bad or
 * missing text into 0, false or an empty value. Set writes only strings and booleans, and only to
 * the current-user key, so a value from a higher source still wins when read back.
 */
using GARRADEX.NeoCrossCutter;
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Linq;
using System.Text;
using System.Windows;
using System.IO;
using NLog;

namespace GARRADEX.NeoCrossCutter
{
    public class ConfigReader : IConfigReader
    {
        #region Static members

        static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared reader returned by Instance. SetInstance can replace it, and once it is set
        /// Instance never rebuilds it.
        /// </summary>
        private static IConfigReader instance;

        /// <summary>
        /// Holds the theme preset values and falls back to resource defaults. It is consulted only
        /// when no argument or registry value exists for a key.
        /// </summary>
        private readonly DictionaryConfigReader dictionaryConfigReader;
        public DictionaryConfigReader DictionaryConfigReader
        {
            get { return dictionaryConfigReader; }
        }

        private static bool trialMode = false;

        /// <summary>
        /// Command-line settings with case-insensitive keys. Only arguments containing '=' are
        /// kept, the first occurrence of a key wins, and the value is everything after the first
        /// '=': "Key=a=b" stores "a=b".
        /// </summary>
        Dictionary<String, String> arguments = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        private ConfigReader()
        {
            this.dictionaryConfigReader = new DictionaryConfigReader();
        }

        public static void SetInstance(IConfigReader configReader)
        {
            instance = configReader;
        }

        /// <summary>
        /// Built lazily on first read. The theme is read and applied during this first call, before
        /// any caller can pass command-line arguments to the new reader. So the preset comes from
        /// the registry or the defaults, and a ConfigTheme argument set later does not change it.
        /// </summary>
        public static IConfigReader Instance
        {
            get
            {                               
                if (null == instance)
                {
                    // If UseDictionarySettings is set before the first read, arguments and the
                    // registry are skipped and no theme is applied, which leaves only resource
                    // defaults and later Set calls.
                    if (UseDictionarySettings)
                    {
                        instance = new DictionaryConfigReader();
                    }
                    else
                    {
                        var configReader = new ConfigReader();
                        instance = configReader;
                        string configTheme = configReader.GetString(ConfigurationKeys.ConfigTheme);
                        // Presets go into the inner dictionary because ConfigReader.Set rejects
                        // the integer values the presets pass.
                        ConfigThemeInitialiser.InitialiseConfiguration(configReader.DictionaryConfigReader, configTheme);
                    }
                }
                return instance;
            }
        }
        public static bool UseDictionarySettings { get; set; }
        public static string AppTitle
        {
            get
            {
                // The expiry shown is the link timestamp plus 90 days, formatted as
                // day/month/year.
                if (TrialMode)
                    return string.Format("TEST VERSION - WILL EXPIRE ON {0:dd/MM/yyyy}", RetrieveLinkerTimestamp().AddDays(90));

                return UserInterfaceStrings.AppTitle;
            }
        }
        public static bool TrialMode
        {
            get { return trialMode; }
        }
        public static bool TrialExpired
        {
            get
            {
                // The comparison uses local time on both sides, because RetrieveLinkerTimestamp
                // already converts to local.
                return (RetrieveLinkerTimestamp().AddDays(90) < DateTime.Now);
            }
        }

        #endregion

        #region Interface methods
        /// <summary>
        /// This method parses an arguments array into a dictionary.
        /// Dictionary entries are in the format [Key]=[Value].
        /// </summary>
        /// <param name="args"> String array of arguments to convert into dictionary entries</param>
        public void SetCommandLineArguments(String[] args)
        {
            //We need to parse through the provided arguments
            foreach (String arg in args)
            {
                //Check for the presense of the "=" sign.
                if (arg.Contains("=") && !arguments.ContainsKey(arg.Split('=')[0]))
                {
                    //If it's available - add it to our dictionary.
                    arguments.Add(arg.Split('=')[0], arg.Split(new char[] { '=' }, 2)[1]);                    
                }
            }
        }

        /// <summary>
        /// A value found in the arguments or the registry is returned as text even when it is
        /// empty, so an empty registry string hides the default, and a DWORD of 1 comes back as
        /// "1". Otherwise the inner dictionary answers. A null result, an empty result or any
        /// exception becomes an empty string.
        /// </summary>
        public string GetString(ConfigurationKeys configurationKey)
        {
            configurationKey = configurationKey.Canonical();
            object outResult = GetRegistryValue(configurationKey.ToString());

            if (outResult != null)
                return outResult.ToString();
            
                try
                {                    
                    string outValue = this.dictionaryConfigReader.GetString(configurationKey);
                    return (string.IsNullOrEmpty(outValue)) ? string.Empty : outValue;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, string.Format("Unable to retrieve setting (" + configurationKey.ToString() + ") from eith Registry or DefaultSettings: "));                  

                    return String.Empty;
                }
            
        }

        public int GetInt32(ConfigurationKeys configurationKey)
        {
            int intValue;

            // Empty, non-numeric or out-of-range text yields 0: "abc" gives 0 and "300" gives 300.
            if (int.TryParse(GetString(configurationKey), out intValue))
                return intValue;
            
            return 0;
        }

        public uint GetUInt32(ConfigurationKeys configurationKey)
        {
            uint uintValue;

            // Negative text such as "-5" fails to parse and yields 0.
            if (uint.TryParse(GetString(configurationKey), out uintValue))
                return uintValue;

            return 0;
        }

        public String[] GetStringArray(ConfigurationKeys configurationKey)
        {
            string value = GetString(configurationKey);

            if (!string.IsNullOrEmpty(value))
                return value.Split("\r\n;".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            return new String[] { };
        }

        public bool GetBool(ConfigurationKeys configurationKey)
        {
            string stringValue = GetString(configurationKey);

            // "True" in any case, or exactly "1", is true. "yes", "0" and empty text are false.
            // Booleans written by Set as DWORD 1 or 0 read back correctly.
            return stringValue.Equals("True", StringComparison.InvariantCultureIgnoreCase) || stringValue.Equals("1");
        }

        public TimeSpan GetTimeSpan(ConfigurationKeys configurationKey)
        {
            // The value is whole seconds. Unreadable text gives a zero TimeSpan.
            int seconds = GetInt32(configurationKey);
            
            return new TimeSpan(0, 0, seconds);
        }

        public void Set(ConfigurationKeys configurationKey, object value)
        {
            configurationKey = configurationKey.Canonical();
            // Dispatches on the runtime type name. A null value throws NullReferenceException,
            // because GetType is called on it.
            switch (value.GetType().ToString().ToLower())
            {
                case "system.string":
                    SetRegistryValue(configurationKey.ToString(), (string)value, RegistryValueKind.String);
                    break;

                case "system.boolean":
                    SetRegistryValue(configurationKey.ToString(), ((((bool)value).Equals(true)) ? 1 : 0), RegistryValueKind.DWord);
                    break;

                default:
                    // Any other type, including int, is logged and then rejected with
                    // NotImplementedException.
                    Logger.Warn("ConfigReader set failed: NotImplemented for data type " + value.GetType().ToString());
                    throw new NotImplementedException();
            }
        }

        #endregion

        #region Private Methods

        private object GetRegistryValue(string key)
        {
            object result = null;

            // Arguments shadow every registry location. Among the registry keys, the machine
            // policy key wins over the machine software key, which wins over the user key.
            if (arguments.ContainsKey(key))
            {
                result = arguments[key];
            }
            else
            {
                result = GetValue(RegistryHive.LocalMachine, DefaultSettings.AgentPolicyKey, key, null);
                if (result == null)
                {
                    result = GetValue(RegistryHive.LocalMachine, DefaultSettings.AgentSoftwareKey, key, null);

                    if (result == null)
                        result = GetValue(RegistryHive.CurrentUser, DefaultSettings.AgentUserKey, key, null);
                }
            }

            return result;
        }

        private object GetValue(RegistryHive hive, string key, string valueName, object defaultValue)
        {
            object outValue = null;

            RegistryKey openBaseKeyResult = null;
            RegistryKey openSubKeyResult = null;
            try
            {
                openBaseKeyResult = RegistryKey.OpenBaseKey(hive, RegistryView.Default);

                if (openBaseKeyResult != null)
                {
                    openSubKeyResult = openBaseKeyResult.OpenSubKey(key);
                    if (openSubKeyResult != null)
                    {
                        string[] valueNames = openSubKeyResult.GetValueNames();

                        // Value names are matched case-insensitively, and the matching value is
                        // then read by the requested name.
                        foreach (string result in valueNames)
                        {
                            if (result.Equals(valueName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                outValue = openSubKeyResult.GetValue(valueName, defaultValue);
                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                // Any failure returns what was read so far, which is null unless the value was
                // already found. The finally block still closes both keys.
                return outValue;
            }
            finally
            {
                if (openBaseKeyResult != null)
                    openBaseKeyResult.Close();

                if (openSubKeyResult != null)
                    openSubKeyResult.Close();
            }

            return outValue;
        }
        
        private void SetRegistryValue(string key, object value, RegistryValueKind kind)
        {
            Logger.Trace("ConfigReader SetConfigurationValue for key " + key);

            // Limits key creation to one try, so the loop runs at most twice.
            bool fAttemptedUserKeyCreate = false;

            do
            {
                using (RegistryKey registrySubKey = Registry.CurrentUser.OpenSubKey(DefaultSettings.AgentUserKey, true))
                {
                    // On the first pass with a missing user key, the key is created, and continue
                    // re-tests while(true) so the new key is reopened for writing on the second
                    // pass.
                    if (null == registrySubKey && !fAttemptedUserKeyCreate)
                    {
                        try
                        {
                            Registry.CurrentUser.CreateSubKey(DefaultSettings.AgentUserKey)?.Close();
                            fAttemptedUserKeyCreate = true;
                            continue;
                        }
                        catch (System.Exception ex)
                        {
                            Logger.Warn(ex, "Error creating user key" + key);
                        }
                    }
                    // If creation failed, the key is still null and the value is not written; only
                    // the earlier warning is logged.
                    if (registrySubKey != null)
                    {
                        registrySubKey.SetValue(key, value, kind);
                        registrySubKey.Close();
                    }
                }

                break;
            } while (true);
        }

        /// <summary>
        /// Reads the first 2048 bytes of the calling assembly's file. The 32-bit value at offset 60
        /// gives the PE header position, and the 32-bit value 8 bytes past it is read as seconds
        /// since the Unix epoch in UTC, then converted to local time. For example, if offset 60
        /// holds 128, the timestamp is read at 136. A file that cannot be opened throws to the
        /// caller.
        /// </summary>
        private static DateTime RetrieveLinkerTimestamp()
        {
            string filePath = System.Reflection.Assembly.GetCallingAssembly().Location;
            const int c_PeHeaderOffset = 60;
            const int c_LinkerTimestampOffset = 8;
            byte[] buffer = new byte[2048];

            System.IO.Stream stream = null;
            try
            {
                stream = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                stream.Read(buffer, 0, 2048);
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            int i = System.BitConverter.ToInt32(buffer, c_PeHeaderOffset);
            int uSecondsSince1970 = System.BitConverter.ToInt32(buffer, i + c_LinkerTimestampOffset);
            DateTime localTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            localTime = localTime.AddSeconds(uSecondsSince1970);
            localTime = localTime.ToLocalTime();
            return localTime;
        }

        #endregion
    }
}

/*
 * Answers settings from an in-memory map keyed by setting name and falls back to the built-in
 * resource defaults for keys never set. Set changes only memory, and command-line arguments are
 * ignored.
 */
using System.Collections.Generic;

namespace GARRADEX.NeoCrossCutter
{
    public class DictionaryConfigReader : IConfigReader
    {
        readonly Dictionary<string, string> settings;

        public DictionaryConfigReader()
        {
            this.settings = new Dictionary<string, string>();
        }

        public void SetCommandLineArguments(string[] args)
        {
        }

        public string GetString(ConfigurationKeys configurationKey)
        {
            return GetSetting(configurationKey);
        }
        /// <summary>
        /// Unlike ConfigReader, non-numeric text throws FormatException instead of giving 0. A
        /// missing resource gives null, which converts to 0.
        /// </summary>
        public int GetInt32(ConfigurationKeys configurationKey)
        {
            return System.Convert.ToInt32(this.GetSetting(configurationKey));
        }
        public uint GetUInt32(ConfigurationKeys configurationKey)
        {
            return System.Convert.ToUInt32(this.GetSetting(configurationKey));
        }
        public string[] GetStringArray(ConfigurationKeys configurationKey)
        {
            if (!string.IsNullOrEmpty(GetSetting(configurationKey)))
                return GetSetting(configurationKey).Split("\r\n;".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);

            return new string[] { };
        }
        /// <summary>
        /// Accepts only "True" or "False" in any case. "1" throws FormatException, and null gives
        /// false.
        /// </summary>
        public bool GetBool(ConfigurationKeys configurationKey)
        {
            return System.Convert.ToBoolean(this.GetSetting(configurationKey));
        }
        public System.TimeSpan GetTimeSpan(ConfigurationKeys configurationKey)
        {
            return new System.TimeSpan(0, 0, System.Convert.ToInt32(this.GetSetting(configurationKey)));
        }
        /// <summary>
        /// Stores the value's text form, so after Set(key, 60) GetInt32 reads back 60. A second Set
        /// replaces the first.
        /// </summary>
        public void Set(ConfigurationKeys configurationKey, object value)
        {
            configurationKey = configurationKey.Canonical();
            if (settings.ContainsKey(configurationKey.ToString()))
            {
                settings[configurationKey.ToString()] = System.Convert.ToString(value);
            }
            else
            {
                settings.Add(configurationKey.ToString(), System.Convert.ToString(value));
            }
        }

        private string GetSetting(ConfigurationKeys configurationKey)
        {
            configurationKey = configurationKey.Canonical();
            string outValue = string.Empty;
            if (settings.ContainsKey(configurationKey.ToString()))
            {
                outValue = settings[configurationKey.ToString()];
            }
            else
            {
                // ResourceManager returns null for a name with no resource entry, so GetString can
                // return null here.
                outValue = DefaultSettings.ResourceManager.GetString(configurationKey.ToString());
            }
            return outValue;
        }
    }
}

/*
 * Contract for reading configuration values by ConfigurationKeys as string, int, uint, string
 * array, bool or TimeSpan, and for writing them.
 */
using System;

namespace GARRADEX.NeoCrossCutter
{
    public interface IConfigReader
    {
        /// <summary>
        /// Takes the raw command-line arguments; the interface leaves how they affect later lookups
        /// to the implementation.
        /// </summary>
        void SetCommandLineArguments(string[] args);

        string GetString(ConfigurationKeys configurationKey);

        int GetInt32(ConfigurationKeys configurationKey);

        uint GetUInt32(ConfigurationKeys configurationKey);

        string[] GetStringArray(ConfigurationKeys configurationKey);

        bool GetBool(ConfigurationKeys configurationKey);

        TimeSpan GetTimeSpan(ConfigurationKeys configurationKey);

        /// <summary>
        /// Takes the value as object, so one setter serves every key whatever getter later reads
        /// it.
        /// </summary>
        void Set(ConfigurationKeys configurationKey, object value);
    }
}

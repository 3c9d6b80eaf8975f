/*
 * Shared display settings: the full date-time format pattern and a British date format provider.
 */
using System.Globalization;
using System;

namespace GARRADEX.NeoCrossCutter
{
    public class Constants
    {
        public const string DateTimeDisplayString = "F";

        internal const int NoEventSourceErrorId = UInt16.MaxValue;

        public static IFormatProvider DateFormatProvider
        {
            get
            {
                // A new culture is built on every read, with user overrides turned off.
                return new CultureInfo("en-GB", false).DateTimeFormat;
            }
        }
    }
}

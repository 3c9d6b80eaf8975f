using System;
using System.Text.RegularExpressions;

namespace TaltaRen
{
    public static class StringValueExtension
    {
        /// <summary>
        /// Returns associated string value of given enum object if a StringValueAttribute is added to the enum element. 
        /// If string value is not specified then the enum name will be returned.
        /// </summary>
        /// <param name="value">Enum value.</param>
        /// <returns>String value of enum element if StringValueAttribute is applied, otherwise enum element name string value.</returns>
        public static string ToStringValue(this Enum value)
        {
            // Get the static field for the value
            var fi = value.GetType().GetField(value.ToString());

            // Get the string value attributes
            // Return the first if there was a match.
            var attribs = (StringValueAttribute[])fi?.GetCustomAttributes(typeof(StringValueAttribute), false);
            if (attribs == null || attribs.Length == 0)
            {
                return value.ToString();
            }

            return attribs[0].Value;
        }

        /// <summary>
        /// Gets corresponding enum value of given input string. 
        /// If StringValueAttribute is not added to the enum then conversion is done based on the name of the enum.
        /// If input string starts with "0x" or "0X" then it will be converted from hexadecimal string to its corresponding enum.
        /// </summary>
        /// <param name="str">Input string.</param>
        /// <returns>Enum value.</returns>
        public static T ToEnum<T>(this string str)
        {
            if (str.Length <= 4 && Regex.Match(str, "^0[xX][A-Fa-f0-9]{2}$").Success)
            {
                var valString = str.ToUpper().Replace("0X", "");
                return (T)Enum.Parse(typeof(T), int.Parse(valString, System.Globalization.NumberStyles.HexNumber).ToString(), true);
            }
            foreach (T val in Enum.GetValues(typeof(T)))
            {
                var attribs = (StringValueAttribute[])val.GetType().GetField(val.ToString()).GetCustomAttributes(typeof(StringValueAttribute), false);
                if (attribs != null && attribs.Length > 0 && attribs[0].Value.Equals(str))
                {
                    return val;
                }
            }

            return (T)Enum.Parse(typeof(T), str, true);
        }
    }
}

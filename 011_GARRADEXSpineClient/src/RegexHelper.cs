namespace GARRADEX.SpineClient
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Reads fields out of the server's responses. A named parameter is a name=value pair, one a
    /// line or joined by '&amp;', its value percent-encoded; an XML tag value is the text between
    /// &lt;TAG&gt; and &lt;/TAG&gt;. A field that is not there reads as null.
    /// </summary>
    public static class RegexHelper
    {
        public static string GetNamedParameter(string response, string name)
        {
            return GetNamedParameters(response, name).FirstOrDefault();
        }

        public static IEnumerable<string> GetNamedParameters(string response, string name)
        {
            if (string.IsNullOrEmpty(response))
            {
                return Enumerable.Empty<string>();
            }

            return Regex.Matches(response, "(?:^|[&\\r\\n])" + Regex.Escape(name) + "=([^&\\r\\n]*)")
                .Cast<Match>()
                .Select(m => Uri.UnescapeDataString(m.Groups[1].Value))
                .ToList();
        }

        public static string GetXmlTagValue(string response, string tag)
        {
            if (string.IsNullOrEmpty(response))
            {
                return null;
            }

            var match = Regex.Match(response, "<" + Regex.Escape(tag) + ">(.*?)</" + Regex.Escape(tag) + ">", RegexOptions.Singleline);
            return match.Success ? match.Groups[1].Value : null;
        }
    }
}

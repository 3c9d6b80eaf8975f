/*
 * Posts a request as UTF-8 text/xml to a URL and returns the whole reply body, read as UTF-8. The
 * request stream is closed before GetResponse sends the request. An HTTP error status makes
 * GetResponse throw a WebException, so Post returns a body only for success codes.
 */
namespace GARRADEX.SpineClient
{
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Text;

    using NLog;

    public class WebRequestResponse : IWebRequestResponse
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public string Post(string url, string request)
        {
            Logger.Debug(string.Format(CultureInfo.CurrentCulture, "WebRequestResponse - POST {0}", url));

            // The length is taken from the encoded bytes, not the characters, since a character
            // such as é takes two UTF-8 bytes.
            var body = Encoding.UTF8.GetBytes(request);
            var webRequest = (HttpWebRequest)WebRequest.Create(url);
            webRequest.Method = "POST";
            webRequest.ContentType = "text/xml; charset=UTF-8";
            webRequest.ContentLength = body.Length;

            using (var stream = webRequest.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }

            using (var webResponse = (HttpWebResponse)webRequest.GetResponse())
            using (var reader = new StreamReader(webResponse.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}

namespace GARRADEX.SpineClient
{
    public interface IWebRequestResponse
    {
        /// <summary>
        /// Posts the request text to the URL and returns the response body. A reply other than
        /// success comes back as a WebException.
        /// </summary>
        string Post(string url, string request);
    }
}

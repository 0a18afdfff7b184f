/*
 * Runs a blocking HTTP GET through one shared HttpClient with a 10 s timeout, returning the body
 * text or an empty string, never an exception.
 */
using System.Text;

namespace quavoza.top0CameraTool.TOP0CommonTools
{
    public static class HttpHelper
    {
        static readonly HttpClient httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        /// <summary>
        /// GET url?query; the answer text, or an empty string on any failure
        /// </summary>
        public static string Get(string url, string query, Encoding encoding = null)
        {
            try
            {
                if (!string.IsNullOrEmpty(query))
                {
                    // Adds the query with & when the URL already has one, e.g. "a?x=1" plus "y=2"
                    // gives "a?x=1&y=2".
                    url += (url.Contains('?') ? "&" : "?") + query;
                }
                // Blocks the caller; a timeout, network error or non-2xx status ends in the catch.
                using var response = httpClient.GetAsync(url).GetAwaiter().GetResult();
                response.EnsureSuccessStatusCode();
                return (encoding ?? Encoding.UTF8).GetString(response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult());
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}

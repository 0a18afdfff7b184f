using System.Net;
using System.Text;

namespace quavoza.top0CameraTool.TOP0CommonTools
{
    /// <summary>
    /// HTTP to the camera's CGI with the camera's web user, authenticated as the camera asks (Basic or Digest)
    /// </summary>
    public static class Http4AuthHelper
    {
        /// <summary>
        /// POST the form to the camera; the answer text, or an empty string on any failure
        /// </summary>
        public static string TOPPost(string url, string postData, Encoding encoding, string userName, string password, string contentType = null)
        {
            var content = new StringContent(postData ?? string.Empty, encoding, contentType ?? "application/x-www-form-urlencoded");
            return Send(HttpMethod.Post, url, content, encoding, userName, password);
        }

        /// <summary>
        /// GET from the camera; the answer text, or an empty string on any failure
        /// </summary>
        public static string TOPGet(string url, Encoding encoding, string userName, string password)
        {
            return Send(HttpMethod.Get, url, null, encoding, userName, password);
        }

        static string Send(HttpMethod method, string url, HttpContent content, Encoding encoding, string userName, string password)
        {
            try
            {
                using var handler = new HttpClientHandler { Credentials = new NetworkCredential(userName, password) };
                using var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(5) };
                using var request = new HttpRequestMessage(method, url) { Content = content };
                using var response = client.SendAsync(request).GetAwaiter().GetResult();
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

/*
 * Helpers on HttpResponseMessage: a null-tolerant check for status 410 Gone, reading the body as a
 * string, and the Location header as text.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Subtitles2
{
    public static class HttpExtensions
    {
        public static bool IsGone(this HttpResponseMessage response)
        {
            return response != null && response.StatusCode == HttpStatusCode.Gone;
        }

        public static async Task<string> ReadBodyAsync(this HttpResponseMessage response)
        {
            // Unlike IsGone, this throws on a null response.
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// The link the answer points to (its Location header), or null.
        /// </summary>
        public static string GetOpenUrl(this HttpResponseMessage response)
        {
            return response.Headers.Location == null ? null : response.Headers.Location.ToString();
        }
    }
}

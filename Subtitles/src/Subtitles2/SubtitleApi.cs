/*
 * Fetches named JSON pages from the backend and deserializes them with DataContractJsonSerializer.
 * FetchTypedAsync builds on FetchPageAsync, so both follow the same failure rule: any exception or
 * non-success status ends in null, and no exception ever reaches the caller.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;

namespace Subtitles2
{
    /// <summary>
    /// The program's own backend: "{BaseUrl}{name}.json?platform=…&amp;build=…" pages. Item2 of each
    /// answer is the URL that was fetched; a failed fetch or parse gives null.
    /// </summary>
    public static class SubtitleApi
    {
        public const string ApiKeyName = "api-key";

        public static string BaseUrl
        {
            get
            {
                // SUBTITLES_API_URL overrides the default and is read on every access. It must end
                // in a slash, because the page name is appended to it directly.
                return Environment.GetEnvironmentVariable("SUBTITLES_API_URL") ?? "https://media-lookup.example/";
            }
        }

        public static async Task<Tuple<byte[], string>> FetchPageAsync(IUpdateStore platform, string name)
        {
            try
            {
                // For name "auth" this gives {BaseUrl}auth.json?platform=<lower-cased
                // version>&build=<build>.
                string url = string.Format(BaseUrl + "{0}.json?platform={1}&build={2}", name, platform.GetVersion().ToLower(), platform.GetBuild());

                // A new client is created for each fetch and disposed when it ends.
                using (HttpClient client = new HttpClient())
                {
                    HttpResponseMessage response = await client.GetAsync(url);

                    if (response.IsSuccessStatusCode)
                    {
                        return Tuple.Create(await response.Content.ReadAsByteArrayAsync(), url);
                    }
                }
            }
            catch (Exception) { }

            return null;
        }

        public static async Task<Tuple<object, string>> FetchTypedAsync(IUpdateStore platform, string name, Type type)
        {
            Tuple<byte[], string> page = await FetchPageAsync(platform, name);

            if (page != null)
            {
                try
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(type);
                    // The type must be readable as a data contract. A mismatch or bad JSON is
                    // swallowed and gives null.
                    return Tuple.Create(serializer.ReadObject(new MemoryStream(page.Item1)), page.Item2);
                }
                catch (Exception) { }
            }

            return null;
        }
    }
}

using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace WPCommon
{
    public static class ChinaMapVersion
    {
        class SatelliteMapData
        {
            [JsonProperty(PropertyName = "isbn")]
            public string Version { get; set; }
        }

        /// <summary>
        /// Satellite map version service endpoint.
        /// </summary>
        const string SatelliteMapVersionUri = "http://sps.data.example/info";

        // Normally, HttpClient timeout is set to 100 sec. We don't use the default but 60 sec to be more
        // responive in Drive UX. We don't set it to less than 60 sec because the response might take the server's time. 
        // 30 sec impairs 6 % of error recovery rate.
        static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(60.0);

        public static async Task<string> GetSatelliteMapVersionAsync(CancellationToken token)
        {
            try
            {
                using (var request = CreateRequest(SatelliteMapVersionUri))
                using (var client = new HttpClient { Timeout = RequestTimeout })
                using (var response = await client.SendAsync(request, token))
                {
                    // No HTTP response means no version is known, the same result as a failure.
                    if (response == null)
                    {
                        return null;
                    }

                    using (var readStream = await response.Content.ReadAsStreamAsync())
                    using (var streamReader = new StreamReader(readStream))
                    using (var jsonReader = new JsonTextReader(streamReader))
                    {
                        var serializer = new JsonSerializer();

                        // No Content means the service gives no satellite version, so the caller
                        // gets null.
                        if (response.StatusCode == System.Net.HttpStatusCode.NoContent)
                        {
                            //Guaranteed 100% SATMAP blockage.
                            return null;
                        }
                        else if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            // The body's "isbn" field is taken as the version string; it may be
                            // null if the field is absent.
                            var deserializableData = serializer.Deserialize<SatelliteMapData>(jsonReader);

                            return deserializableData.Version;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // When there was an exception b/c of I/O error or target server was not avaliable, 
                // The app doesn't have the latest version of Satallite map. Thus returns null as a failure result.
                return null;
            }

            return null;
        }

        static HttpRequestMessage CreateRequest(string url)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            // Adds "utf-8" with quality 1.0 to the request's Accept-Encoding header.
            request.Headers.AcceptEncoding.Add(new StringWithQualityHeaderValue("utf-8", 1.0));
            return request;
        }
    }
}

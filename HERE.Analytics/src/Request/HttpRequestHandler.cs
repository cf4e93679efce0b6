using System;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using HERE.Analytics.Model;
using Newtonsoft.Json;

namespace HERE.Analytics.Request
{
    /// <summary>
    /// Posts each package as JSON to the batch import address of the analytics host.
    /// </summary>
    internal class HttpRequestHandler : IRequestHandler, IDisposable
    {
        private const string BatchPath = "/v1/import";

        private readonly HttpClient _httpClient = new HttpClient();
        private readonly Uri _batchUri;

        public HttpRequestHandler(string host)
        {
            // A bare host name is taken as https.
            if (!host.Contains("://"))
            {
                host = "https://" + host;
            }
            _batchUri = new Uri(host.TrimEnd('/') + BatchPath);
        }

        /// <summary>
        /// A failed connection or a refused package raises a WebException, so the flush handler
        /// keeps the events and sends them again later.
        /// </summary>
        public async Task MakeRequestAsync(Package package, CancellationToken cancellationToken)
        {
            package.RequestedTimestamp = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
            string json = JsonConvert.SerializeObject(package);

            HttpResponseMessage response;
            try
            {
                response = await _httpClient.PostAsync(_batchUri, new StringContent(json, Encoding.UTF8, "application/json"), cancellationToken);
            }
            catch (HttpRequestException e)
            {
                throw new WebException(e.Message, e, WebExceptionStatus.ConnectFailure, null);
            }

            using (response)
            {
                if (!response.IsSuccessStatusCode)
                {
                    throw new WebException("Analytics upload refused: " + (int)response.StatusCode, WebExceptionStatus.ProtocolError);
                }
            }
        }

        public void Dispose()
        {
            _httpClient.Dispose();
        }
    }
}

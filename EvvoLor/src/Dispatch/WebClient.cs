using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using EvvoLor.Backends;
using EvvoLor.JsonConverter;

namespace EvvoLor.Dispatch
{
    /// <summary>
    /// Outcome of one HTTP request: the body on success, otherwise the error details.
    /// </summary>
    internal class HttpResponse
    {
        public ScbeResponseStatus Status { get; set; }
        public string ResponseData { get; set; }
        /// <summary>
        /// The server's Date header (RFC 1123), null when absent.
        /// </summary>
        public string DateHeader { get; set; }
        public Exception ErrorException { get; set; }
        public string ErrorMessage { get; set; }
        public int HttpStatusCode { get; set; }
        public string HttpStatusDescription { get; set; }
        public string ServerErrorCode { get; set; }
        public string ServerErrorMessage { get; set; }
    }

    /// <summary>
    /// Sends requests to the web service with the user's credentials. The setting (environment
    /// variable) EVVOLOR_SERVICE_HOST, e.g. "http://127.0.0.1:8080", sends them to another host.
    /// </summary>
    internal class WebClient
    {
        private static readonly HttpClient client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        public string ServiceUrl { get; set; }
        public string AuthenticationHeader { get; set; }
        /// <summary>
        /// Request timeout in seconds.
        /// </summary>
        public int Timeout { get; set; }
        public string UserCountry { get; set; }
        public string UserId { get; set; }
        public string UserAgent { get; set; }

        public WebRequest CreateWebRequest(Method method, string uri)
        {
            return CreateWebRequest(method, new Uri(uri, UriKind.Absolute));
        }

        public WebRequest CreateWebRequest(Method method, Uri uri)
        {
            var host = Environment.GetEnvironmentVariable("EVVOLOR_SERVICE_HOST");
            if (!string.IsNullOrEmpty(host))
            {
                var target = new Uri(host);
                uri = new UriBuilder(uri) { Scheme = target.Scheme, Host = target.Host, Port = target.Port }.Uri;
            }
            return new WebRequest(method, uri);
        }

        /// <summary>
        /// Sends the request and calls back on the caller's synchronization context, unless the
        /// request was aborted.
        /// </summary>
        public async void ExecuteAsync(WebRequest request, Action<HttpResponse> callback)
        {
            var response = await Send(request);
            if (!request.Aborted && callback != null)
            {
                callback(response);
            }
        }

        private async Task<HttpResponse> Send(WebRequest request)
        {
            var response = new HttpResponse();
            var message = new HttpRequestMessage(new HttpMethod(request.Method.ToString()), request.Uri);
            if (request.Payload != null)
            {
                message.Content = new StringContent(request.Payload, Encoding.UTF8, "application/json");
            }
            if (!string.IsNullOrEmpty(AuthenticationHeader))
            {
                message.Headers.TryAddWithoutValidation("Authorization", AuthenticationHeader);
            }
            message.Headers.TryAddWithoutValidation("User-Agent", UserAgent);
            message.Headers.TryAddWithoutValidation("userId", UserId);
            message.Headers.TryAddWithoutValidation("userCountry", UserCountry);
            message.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            request.Cancellation.CancelAfter(TimeSpan.FromSeconds(Timeout));
            try
            {
                using (var reply = await client.SendAsync(message, request.Cancellation.Token))
                {
                    var body = await reply.Content.ReadAsStringAsync();
                    response.HttpStatusCode = (int)reply.StatusCode;
                    response.HttpStatusDescription = reply.ReasonPhrase;
                    response.DateHeader = reply.Headers.Date.HasValue ? reply.Headers.Date.Value.ToString("r") : null;
                    if (reply.IsSuccessStatusCode)
                    {
                        response.Status = ScbeResponseStatus.Completed;
                        response.ResponseData = body;
                    }
                    else
                    {
                        response.Status = ScbeResponseStatus.Error;
                        response.ErrorMessage = string.Format("{0} {1}", response.HttpStatusCode, reply.ReasonPhrase);
                        ReadServerError(body, response);
                    }
                }
            }
            catch (OperationCanceledException thrown)
            {
                response.Status = ScbeResponseStatus.TimedOut;
                response.ErrorException = thrown;
                response.ErrorMessage = "The request timed out";
            }
            catch (Exception thrown)
            {
                response.Status = ScbeResponseStatus.Error;
                response.ErrorException = thrown;
                response.ErrorMessage = thrown.Message;
            }
            return response;
        }

        /// <summary>
        /// Takes errorCode and errorMessage from a JSON error body; other bodies are ignored.
        /// </summary>
        private static void ReadServerError(string body, HttpResponse response)
        {
            try
            {
                var error = ScbeJsonConverter.Deserialize<MelsanorErrorStructure>(body);
                response.ServerErrorCode = error.errorCode;
                response.ServerErrorMessage = error.errorMessage;
            }
            catch (Exception)
            {
            }
        }
    }
}

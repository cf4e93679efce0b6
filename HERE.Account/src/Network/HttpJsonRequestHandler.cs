/*
 * Sends one JSON HTTP request and turns the reply into either a typed result or an exception.
 * RequestAsync builds the message with CreateRequest, sends it on a new HttpClient limited by the
 * timeout given to the constructor, and then reads the body as JSON. A reply whose status matches
 * the expected success status is deserialized as TReturnType. Any other status is deserialized as
 * TRequestErrorType and thrown inside RequestException, while transport failures and unreadable
 * error bodies become NetworkException. GET requests carry a millisecond timestamp query
 * parameter, and each built request asks for no caching.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using HERE.Account.Exceptions;
using Newtonsoft.Json;


namespace HERE.Account.Network
{
    internal class HttpJsonRequestHandler : IJsonRequestHandler
    {
        private readonly TimeSpan _timeout;

        public HttpJsonRequestHandler(TimeSpan timeout)
        {
            _timeout = timeout;
        }

        public async Task<TReturnType> RequestAsync<TReturnType, TRequestErrorType>(string url, JsonRequestType type, object requestData, string authorizationScheme, string autorizationToken, RequestStatus successStatus, CancellationToken token)
        {
            try
            {
                // Each call creates and disposes its own request, client and response, so no
                // connection or header state is shared between calls.
                using (var request = CreateRequest(url, type, requestData, authorizationScheme, autorizationToken))
                using (var httpClient = new HttpClient() { Timeout = _timeout })
                using (var response = await httpClient.SendAsync(request, token))
                {
                    if (response == null)
                    {
                        throw new NetworkException("no response", null, null);
                    }

                    // A 204 or a missing body returns null for reference types or the zero value
                    // for value types, whatever successStatus was, so a 204 is never treated as an
                    // error.
                    if (response.StatusCode == System.Net.HttpStatusCode.NoContent || response.Content == null) // 204 means no content expected
                    {
                        return default(TReturnType);
                    }
                    
                    using (var stream = await response.Content.ReadAsStreamAsync())
                    using (var reader = new System.IO.StreamReader(stream))
                    using (var jsonReader = new JsonTextReader(reader))
                    {
                        var serializer = new JsonSerializer();

                        // Success needs an exact pair: Updated expects 200 and Created expects 201
                        // (&& binds tighter than ||). For example, successStatus Updated with a
                        // 201 reply falls into the error branch, and the body is read as
                        // TRequestErrorType.
                        if (successStatus == RequestStatus.Updated && response.StatusCode == System.Net.HttpStatusCode.OK
                            || successStatus == RequestStatus.Created && response.StatusCode == System.Net.HttpStatusCode.Created)
                        {
                            return serializer.Deserialize<TReturnType>(jsonReader);
                        }
                        else
                        {
                            TRequestErrorType error;
                            // A body that cannot be read as the error type, such as an HTML page,
                            // becomes a NetworkException carrying the status code, which
                            // RetryingJsonRequestHandler treats as retryable.
                            try
                            {
                                error = serializer.Deserialize<TRequestErrorType>(jsonReader);
                            }
                            catch (Exception ex)
                            {
                                throw new NetworkException("HERE TelviFen request to " + url + " failed due to status code: " + response.StatusCode, ex, response.StatusCode);
                            }

                            // A JSON null body leaves error null, which is reported as a
                            // NetworkException rather than a RequestException.
                            if (error == null)
                            {
                                throw new NetworkException("No valid response", null, response.StatusCode);
                            }

                            // A well-formed error body is thrown as RequestException, not
                            // NetworkException, so the retrying wrapper passes it through without
                            // another attempt.
                            throw new RequestException<TRequestErrorType> { Response = error, StatusCode = response.StatusCode, RequestUri = url };
                        }
                    }
                }
            }
            catch (HttpRequestException ex)
            {
                // Only transport failures reported as HttpRequestException are mapped, with no
                // status code; timeouts and cancellation surface as TaskCanceledException and pass
                // through unchanged.
                throw new NetworkException(ex.Message, ex, null);
            }
        }

        /// <summary>
        /// Maps the request kind to an HTTP verb: Retrieve becomes a GET with a cache-busting
        /// query, SendAndRetrieve becomes a POST, and Update becomes a PUT, each with a body.
        /// </summary>
        private static HttpRequestMessage CreateRequest(string url, JsonRequestType type, object requestData, string authorizationScheme, string autorizationToken)
        {
            HttpRequestMessage request;
            switch (type)
            {
                case JsonRequestType.Retrieve:
                    // The timestamp makes each GET URL unique, so an intermediate cache cannot
                    // answer with an earlier response.
                    var queryPart = "cache_ts=" + GenerateNoCacheStamp();
                    var uriBuilder = new UriBuilder(url);
                    AddQueryPart(uriBuilder, queryPart);
                    request = new HttpRequestMessage(HttpMethod.Get, uriBuilder.Uri);
                    break;

                case JsonRequestType.SendAndRetrieve:
                case JsonRequestType.Update:
                    HttpContent content;
                    string contentType;
                    // With no data, an empty text/plain body is still sent, so POST and PUT always
                    // have Content for the ContentType assignment below.
                    if (requestData == null)
                    {
                        content = new StringContent(string.Empty);
                        contentType = "text/plain";
                    }
                    else
                    {
                        var payload = JsonConvert.SerializeObject(requestData);
                        content = new StringContent(payload);
                        contentType = "application/json";
                    }

                    HttpMethod method = type == JsonRequestType.Update ? HttpMethod.Put : HttpMethod.Post;
                    request = new HttpRequestMessage(method, url) { Content = content };
                    request.Content.Headers.ContentType = new MediaTypeHeaderValue(contentType);
                    break;


                default:
                    throw new ArgumentOutOfRangeException("type", "unknown request type");
            }

            // The scheme is used only alongside a non-null token; a null token sends no
            // Authorization header at all.
            if (autorizationToken != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue(authorizationScheme, autorizationToken);
            }

            request.Headers.CacheControl = new CacheControlHeaderValue { NoCache = true };
            request.Headers.AcceptEncoding.Add(new StringWithQualityHeaderValue("utf-8", 1));
            
            return request;
        }

        private static Int64 GenerateNoCacheStamp()
        {
            // Milliseconds since the Unix epoch, truncated toward zero; for example, 1.5 seconds
            // after the epoch gives 1500.
            return (Int64)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
        }

        private static void AddQueryPart(UriBuilder uriBuilder, string queryPart)
        {
            // UriBuilder.Query includes the leading '?', and the setter adds one back, so it is
            // stripped first. For example, "?a=1" becomes "a=1&cache_ts=1500", while an empty
            // query or a lone "?" is replaced by the new part alone.
            if (uriBuilder.Query != null && uriBuilder.Query.Length > 1)
            {
                uriBuilder.Query = uriBuilder.Query.Substring(1) + "&" + queryPart;
            }
            else
            {
                uriBuilder.Query = queryPart;
            }
        }
    }
}

using System;
using System.Windows;
using System.Net;
using CydeNo.Services.Requests;
using CydeNo.Services.Communication;

namespace CydeNo.Services
{
    /// <summary>
    /// A Service which can use the url shortening service request to return one or more shortened urls 
    /// in response to a request.
    /// </summary>
    public class ShortenUrlService : BaseService, IApplicationService
    {
        /// <summary>
        /// Retrieves the current ShortenUrlService instance.
        /// </summary>
        public static ShortenUrlService Current { get; private set; }

        /// <summary>
        /// Starts the service.
        /// </summary>
        /// <param name="context">Contextual information about the application.</param>
        public void StartService(ApplicationServiceContext context)
        {
            // Current stays null until the platform starts this service, and it is never cleared
            // on stop.
            Current = this;
        }

        /// <summary>
        /// Stops the service.
        /// </summary>
        public void StopService()
        {
        }

        /// <summary>
        /// Generates a shortened url from the long url
        /// </summary>
        /// <param name="handle">The handle of the asynchronous call</param>
        /// <param name="longUrl">Long url for which to generate a shortened url</param>
        public void GetShortUrl(Guid handle, string longUrl)
        {
            ShortenUrlRequest request = new ShortenUrlRequest(longUrl);
            // The handlers are attached before Execute so that a response arriving quickly still
            // raises them.
            request.SuccessfulRequest += OnUrlRequestSuccess;
            request.TimedOut += OnRequestTimeOut;
            request.ErrorRequest += OnRequestError;

            // The handle is queued before the request runs, so the result can be matched to the
            // caller's asynchronous call.
            QueueRequest(handle, request, CommunicationRequestType.GetShortUrl, null);
            request.Execute();
        }

        private void OnUrlRequestSuccess(object sender, EventArgs e)
        {
            // Events from senders of any other type are ignored.
            ShortenUrlRequest request = sender as ShortenUrlRequest;
            if (request != null)
            {
                // Success is always reported with HTTP status OK, together with the handle and
                // query carried by the request.
                OnSuccessfulResult(request.Handle, request.Query, CommunicationRequestType.GetShortUrl,
                    request.Result, HttpStatusCode.OK);
            }
        }
    }
}

/*
 * Exception carrying the decoded error body, the HTTP status and the URL of a failed request.
 */
using System;
using System.Net;

namespace HERE.Account.Network
{
    internal class RequestException<T> : Exception
    {
        public T Response { get; set; }
        public HttpStatusCode StatusCode { get; set; }
        public string RequestUri { get; set; }        
    }
}

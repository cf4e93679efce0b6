/*
 * Immutable event arguments for a request's life: its start, a success or a failure. The
 * constructor is private, so instances come only from the three static factories, each of which
 * fixes Failed, FailReason and StatusCode consistently. BaseService sends start arguments through
 * RequestQueued and success or failure arguments through ResultReceived.
 */
using System;
using System.Net;

namespace CydeNo.Services
{
    public class CommunicationResultArgs : EventArgs
    {
        private readonly CommunicationRequestType requestType;
        private readonly CommunicationFailReason failReason;
        private readonly Guid requestTicket;
        private readonly string query;
        private readonly bool failed;
        private readonly object result;
        /// <summary>
        /// None of the factories passes a message, so every instance carries the empty string here.
        /// </summary>
        private readonly string message;
        private readonly HttpStatusCode statusCode;

        private CommunicationResultArgs(CommunicationRequestType requestType, CommunicationFailReason failReason, Guid ticket, string query, bool failed,
                                        object result, HttpStatusCode statusCode, string message = "")
        {
            this.requestType = requestType;
            this.failReason = failReason;
            this.failed = failed;
            this.result = result;
            this.query = query;
            requestTicket = ticket;
            this.statusCode = statusCode;
            this.message = message;
        }

        public string Query
        {
            get { return query; }
        }

        public Guid RequestTicket
        {
            get { return requestTicket; }
        }

        public CommunicationRequestType RequestType
        {
            get { return requestType; }
        }

        public CommunicationFailReason FailReason
        {
            get { return failReason; }
        }

        public bool Failed
        {
            get { return failed; }
        }

        public HttpStatusCode StatusCode
        {
            get { return statusCode; }
        }

        public object Result
        {
            get { return result; }
        }

        public string Message
        {
            get { return message; }
        }

        public static CommunicationResultArgs GetFailedArguments(
            Guid ticket, string query, CommunicationRequestType requestType, CommunicationFailReason failReason, HttpStatusCode statusCode)
        {
            // Failed is true and Result is null; the reason and status are passed through
            // unchanged.
            return new CommunicationResultArgs(requestType, failReason, ticket, query, true, null, statusCode);
        }

        public static CommunicationResultArgs GetSuccessArguments(
            Guid ticket, string query, CommunicationRequestType requestType, object result, HttpStatusCode statusCode = HttpStatusCode.OK)
        {
            // FailReason is None and Failed false; the status defaults to 200 OK unless the caller
            // supplies another.
            return new CommunicationResultArgs(requestType, CommunicationFailReason.None, ticket, query, false, result, statusCode);
        }

        public static CommunicationResultArgs GetStartRequestArguments(Guid ticket, string query,
                                                                       CommunicationRequestType requestType,
                                                                        object request)
        {
            // Start arguments look like a success except that StatusCode is always 204 NoContent.
            // The request parameter, which is the analytics object from QueueRequest, becomes
            // Result and may be null.
            return new CommunicationResultArgs(requestType, CommunicationFailReason.None, ticket, query, false, request, HttpStatusCode.NoContent);
        }
    }
}

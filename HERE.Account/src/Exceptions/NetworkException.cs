using System;
using System.Net;

namespace HERE.Account.Exceptions
{
    /// <summary>
    /// Thrown when a request gets no usable answer from the server; StatusCode is null when no
    /// response arrived.
    /// </summary>
    public class NetworkException : AccountException
    {
        public HttpStatusCode? StatusCode { get; private set; }

        public NetworkException(string message, Exception innerException, HttpStatusCode? statusCode)
            : base(message, innerException)
        {
            StatusCode = statusCode;
        }
    }
}

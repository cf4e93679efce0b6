using System;

namespace EvvoLor
{
    /// <summary>
    /// Status and error details that every response carries.
    /// </summary>
    public class ScbeResponseBase
    {
        /// <summary>
        /// None until the request finished; Completed on success.
        /// </summary>
        public ScbeResponseStatus Status { get; set; }

        public Exception ErrorException { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// HTTP status of the server reply; 0 for answers of the local store.
        /// </summary>
        public int HttpStatusCode { get; set; }

        public string HttpStatusDescription { get; set; }

        /// <summary>
        /// Error code and message from the body of a failed server reply.
        /// </summary>
        public string ServerErrorCode { get; set; }

        public string ServerErrorMessage { get; set; }

        /// <summary>
        /// The handle of the request this response answers.
        /// </summary>
        public ScbeRequestHandle RequestHandle { get; set; }
    }

    /// <summary>
    /// Response structure for completion of server calls that return no object.
    /// </summary>
    public class ScbeResponse : ScbeResponseBase
    {
        public ScbeResponse()
        {
        }

        /// <summary>
        /// Copies status and error details of another response; null gives an empty response.
        /// </summary>
        public ScbeResponse(ScbeResponse other)
        {
            if (other != null)
            {
                Status = other.Status;
                ErrorException = other.ErrorException;
                ErrorMessage = other.ErrorMessage;
                HttpStatusCode = other.HttpStatusCode;
                HttpStatusDescription = other.HttpStatusDescription;
                ServerErrorCode = other.ServerErrorCode;
                ServerErrorMessage = other.ServerErrorMessage;
                RequestHandle = other.RequestHandle;
                Timestamp = other.Timestamp;
            }
        }

        /// <summary>
        /// Server time of a list reply in milliseconds since 1970, -1 when the server sent none;
        /// a response made from another keeps it.
        /// </summary>
        public long Timestamp { get; set; }
    }
}

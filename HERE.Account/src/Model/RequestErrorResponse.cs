/*
 * Error body returned by the account service, which AccountRequestService maps to exceptions. The
 * error code picks the handling, errorFields feeds field validation errors, and the token and url
 * object feed terms reacceptance.
 */
using System.Collections.Generic;
using HERE.Account.Network;
using Newtonsoft.Json;

namespace HERE.Account.Model
{
    internal class RequestErrorResponse
    {
        [JsonProperty(PropertyName = "errorId")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "errorCode")]
        public RequestErrorType ErrorType { get; set; }

        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }

        [JsonProperty(PropertyName = "errorFields")]
        public List<ErrorField> ErrorFields { get; set; }

        [JsonProperty(PropertyName = "termsReacceptanceToken")]
        public string TermsReacceptanceToken { get; set; }

        [JsonProperty(PropertyName = "url")]
        public ErrorUris Uris { get; set; }
    }
}

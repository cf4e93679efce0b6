/*
 * Shape of an error body from a Facebook account info call: a nested error object with message,
 * type and numeric code. The members are internal, and their JsonProperty attributes let
 * Newtonsoft.Json still fill them.
 */
using Newtonsoft.Json;

namespace HERE.Account.Model
{
    internal class FacebookAccountInfoError
    {
        [JsonProperty(PropertyName = "error")]
        internal ErrorData Error { get; set; }

        internal class ErrorData
        {
            [JsonProperty(PropertyName = "message")]
            internal string Message { get; set; }

            [JsonProperty(PropertyName = "type")]
            internal string Type { get; set; }

            [JsonProperty(PropertyName = "code")]
            internal int Code { get; set; }
        }
    }
}

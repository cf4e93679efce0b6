/*
 * One field-level error from the server: the field name, the error code parsed into
 * FieldErrorType, and the message text.
 */
using HERE.Account.Network;
using Newtonsoft.Json;

namespace HERE.Account.Model
{
    internal class ErrorField
    {
        [JsonProperty(PropertyName = "name")]
        public string FieldName { get; set; }

        [JsonProperty(PropertyName = "errorCode")]
        public FieldErrorType ErrorType { get; set; }

        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }
    }
}

/*
 * Base JSON request body carrying the client ID and client secret, serialized as clientId and
 * clientSecret.
 */
using Newtonsoft.Json;

namespace HERE.Account.Model
{
    internal class BaseRequest
    {
        [JsonProperty(PropertyName = "clientId")]
        public string ClientId { get; set; }

        [JsonProperty(PropertyName = "clientSecret")]
        public string ClientSecret { get; set; }
    }
}

/*
 * Request bodies layered on BaseRequest: sign-in and registration add country code and language,
 * and the external sign-in variant further adds a grant type.
 */
using Newtonsoft.Json;

namespace HERE.Account.Model
{
    internal class BaseSignInOrRegisterRequest : BaseRequest
    {
        [JsonProperty(PropertyName = "countryCode")]
        public string CountryCode { get; set; }

        [JsonProperty(PropertyName = "language")]
        public string Language { get; set; }
    }

    internal class BaseExternalSignInOrRegisterRequest : BaseSignInOrRegisterRequest
    {
        [JsonProperty(PropertyName = "grantType")]
        public string GrantType { get; set; }
    }
}

/*
 * Request body that adds the terms reacceptance token to the client credentials.
 */
using Newtonsoft.Json;

namespace HERE.Account.Model
{
    internal class AcceptTermsRequest : BaseRequest
    {
        [JsonProperty(PropertyName = "termsReacceptanceToken")]
        public string TermsReacceptanceToken { get; set; }
    }
}

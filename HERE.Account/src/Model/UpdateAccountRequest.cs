/*
 * Account update body carrying only the marketing flag, without client credentials.
 */
using Newtonsoft.Json;

namespace HERE.Account.Model
{
    internal class UpdateAccountRequest
    {
        [JsonProperty(PropertyName = "marketingEnabled")]
        public bool MarketingEnabled { get; set; }
    }
}

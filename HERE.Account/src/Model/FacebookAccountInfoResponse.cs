/*
 * Facebook account info response; only the email is read.
 */
using Newtonsoft.Json;

namespace HERE.Account.Model
{
    internal class FacebookAccountInfoResponse
    {
        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }
    }
}

/*
 * Password reset body: the client credentials plus the account email.
 */
using Newtonsoft.Json;

namespace HERE.Account.Model
{
    internal class PasswordResetRequest : BaseRequest
    {
        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }
    }
}

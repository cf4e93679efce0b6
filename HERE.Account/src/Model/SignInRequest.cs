/*
 * Email and password sign-in body, built on the external sign-in base, so it also carries a grant
 * type.
 */
using Newtonsoft.Json;

namespace HERE.Account.Model
{
    internal class SignInRequest : BaseExternalSignInOrRegisterRequest
    {
        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }

        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }
    }
}

/*
 * External sign-in body for Facebook, adding an access token and email to the grant type, country
 * and language fields.
 */
using Newtonsoft.Json;

namespace HERE.Account.Model
{
    internal class SignInFacebookAccountRequest : BaseExternalSignInOrRegisterRequest
    {
        public SignInFacebookAccountRequest() { }

        [JsonProperty(PropertyName = "accessToken")]
        public string AccessToken { get; set; }

        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }
    }
}

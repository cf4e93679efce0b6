/*
 * Sign-in body that sends an existing access token and refresh token along with the grant type,
 * country and language.
 */
using Newtonsoft.Json;

namespace HERE.Account.Model
{
    internal class SilentSignInRequest : BaseExternalSignInOrRegisterRequest
    {
        [JsonProperty(PropertyName = "accessToken")]
        public string AccessToken { get; set; }

        [JsonProperty(PropertyName = "refreshToken")]
        public string RefreshToken { get; set; }
    }
}

/*
 * Sign-in result with the user ID, access token, token type and refresh token. ExpiresIn arrives
 * as whole seconds and is turned into a TimeSpan, so 3600 reads as one hour.
 */
using System;
using Newtonsoft.Json;

namespace HERE.Account.Model
{
    internal class SignInResponse : BaseSignInOrRegisterResponse
    {
        [JsonProperty(PropertyName = "accessToken")]
        public string AccessToken { get; set; }

        [JsonProperty(PropertyName = "tokenType")]
        public string TokenType { get; set; }

        [JsonProperty(PropertyName = "expiresIn")]
        [JsonConverter(typeof(SecondsToIntervalConverter))]
        public TimeSpan ExpiresIn { get; set; }

        [JsonProperty(PropertyName = "refreshToken")]
        public string RefreshToken { get; set; }
    }
}

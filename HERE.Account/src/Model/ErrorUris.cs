/*
 * Terms of service and privacy policy links from an error response, each as a plain string and as
 * a JSON variant, read from short keys.
 */
using Newtonsoft.Json;

namespace HERE.Account.Model
{
    internal class ErrorUris
    {
        [JsonProperty(PropertyName = "tos")]
        public string TermsOfService { get; set; }

        [JsonProperty(PropertyName = "pp")]
        public string PrivacyPolicy { get; set; }

        [JsonProperty(PropertyName = "tosJSON")]
        public string TermsOfServiceJson { get; set; }

        [JsonProperty(PropertyName = "ppJSON")]
        public string PrivacyPolicyJson { get; set; }
    }
}

/*
 * Profile data for the signed-in user: user ID, Facebook ID, names, email, birth date, country,
 * language, the email-verified and marketing flags, and account state. The birth date is parsed as
 * dd/MM/yyyy with the invariant culture. A state value that is not one of the four strings
 * AccountStateConverter accepts makes deserialization fail.
 */
using System;
using Newtonsoft.Json;

namespace HERE.Account.Model
{
    internal class UserDataResponse : BaseSignInOrRegisterResponse
    {
        [JsonProperty(PropertyName = "facebookId")]
        public string FacebookId { get; set; }

        [JsonProperty(PropertyName = "firstname")]
        public string FirstName { get; set; }

        [JsonProperty(PropertyName = "lastname")]
        public string LastName { get; set; }

        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }

        [JsonProperty(PropertyName = "dob")]
        [JsonConverter(typeof(JsonRequestDateConverter))]
        public DateTime DayOfBirth { get; set; }

        [JsonProperty(PropertyName = "countryCode")]
        public string CountryCode { get; set; }

        [JsonProperty(PropertyName = "language")]
        public string Language { get; set; }

        [JsonProperty(PropertyName = "emailVerified")]
        public bool EmailVerified { get; set; }

        [JsonProperty(PropertyName = "marketingEnabled")]
        public bool MarketingEnabled { get; set; }

        [JsonProperty(PropertyName = "state")]
        [JsonConverter(typeof(AccountStateConverter))]
        public AccountState State { get; set; }
    }
}

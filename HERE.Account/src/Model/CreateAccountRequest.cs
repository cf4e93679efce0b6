/*
 * Registration body with email, password, names and date of birth. The date goes through
 * JsonRequestDateConverter, so it is written as dd/MM/yyyy with the invariant culture, day before
 * month.
 */
using System;
using Newtonsoft.Json;

namespace HERE.Account.Model
{
    internal class CreateAccountRequest : BaseSignInOrRegisterRequest
    {
        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }

        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }

        [JsonProperty(PropertyName = "dob")]
        [JsonConverter(typeof(JsonRequestDateConverter))]
        public DateTime DayOfBirth { get; set; }

        [JsonProperty(PropertyName = "firstname")]
        public string FirstName { get; set; }

        [JsonProperty(PropertyName = "lastname")]
        public string LastName { get; set; }
    }
}

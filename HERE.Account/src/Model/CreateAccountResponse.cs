/*
 * Response models: the shared base holds the user ID, and account creation adds nothing further.
 */
using Newtonsoft.Json;

namespace HERE.Account.Model
{
    internal class BaseSignInOrRegisterResponse
    {
        [JsonProperty(PropertyName = "userId")]
        public string UserId { get; set; }
    }

    internal class CreateAccountResponse : BaseSignInOrRegisterResponse
    {
    }
}

/*
 * Facebook profile picture response, where the picture sits under a data object holding its URL,
 * width, height and an is_silhouette flag that is read into IsDefaultProfilePicture.
 */
using Newtonsoft.Json;

namespace HERE.Account.Model
{
    internal class FacebookProfilePictureData
    {
        [JsonProperty(PropertyName = "url")]
        public string PhotoUrl { get; set; }

        [JsonProperty(PropertyName = "is_silhouette")]
        public bool IsDefaultProfilePicture { get; set; }

        [JsonProperty(PropertyName = "width")]
        public int Width { get; set; }

        [JsonProperty(PropertyName = "height")]
        public int Height { get; set; }
    }

    internal class FacebookProfilePictureResponse
    {
        [JsonProperty(PropertyName = "data")]
        public FacebookProfilePictureData Data { get; set; }
    }
}

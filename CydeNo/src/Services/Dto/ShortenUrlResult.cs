/*
 * Holds the URL record of a shortening response, read from the JSON key "url" into Url. The record
 * carries its id, the client id, and both the short and long forms of the URL.
 */
using System.Runtime.Serialization;

namespace CydeNo.Services.Dto
{
    [DataContract(Name="ShortenUrlResult")]
    public class ShortenUrlResult
    {
        [DataMember(Name = "url")]
        public ShortUrlResult Url { get; set; }

        [DataContract]
        public class ShortUrlResult
        {
            [DataMember(Name = "id")]
            public string Id { get; set; }

            [DataMember(Name = "clientid")]
            public string ClientId { get; set; }

            [DataMember(Name = "shortUrl")]
            public string ShortUrl { get; set; }

            [DataMember(Name = "longUrl")]
            public string LongUrl { get; set; }
        }
    }
}

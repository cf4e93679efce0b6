/*
 * Holds a client record with id, secret and email, read from the JSON key "client" into the Result
 * property.
 */
using System.Runtime.Serialization;

namespace CydeNo.Services.Dto
{
    [DataContract(Name="ShortenUrlClientResult")]
    public class ShortenUrlClientResult
    {
        [DataMember(Name = "client")]
        public Client Result { get; set; }

        public class Client
        {
            [DataMember(Name = "id")]
            public string Id { get; set; }

            [DataMember(Name = "secret")] 
            public string Secret { get; set; }

            [DataMember(Name = "email")]
            public string Email { get; set; }
        }
    }
}

/*
 * Holds a location's country, city and region, and can map them to JSON or write them to a binary
 * stream. Serialize and Deserialize must keep the same field order.
 */
using System.IO;
using Newtonsoft.Json;

namespace HERE.Analytics.Model
{
    [JsonObject]
    public class Location : IBinarySerializable
    {
        [JsonProperty("country")]
        public string ThreeLetterCountryCode { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("region")]
        public string Region { get; set; }

        public void Serialize( BinaryWriter writer )
        {
            // BinaryWriter.Write throws on a null string, so a null field is written as an empty
            // string.
            writer.Write( ThreeLetterCountryCode ?? "" );
            writer.Write( City ?? "" );
            writer.Write( Region ?? "" );
        }

        public void Deserialize( BinaryReader reader )
        {
            ThreeLetterCountryCode = reader.ReadString();
            // An empty string reads back as null, so null and empty fields both come back as null.
            if( string.IsNullOrEmpty( ThreeLetterCountryCode ) ) ThreeLetterCountryCode = null;
            City = reader.ReadString();
            if( string.IsNullOrEmpty( City ) ) City = null;
            Region = reader.ReadString();
            if( string.IsNullOrEmpty( Region ) ) Region = null;
        }
    }
}

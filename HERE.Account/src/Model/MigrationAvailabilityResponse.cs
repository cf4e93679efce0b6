/*
 * Response telling whether migration is available, read from the available flag.
 */
using Newtonsoft.Json;

namespace HERE.Account.Model
{
    internal class MigrationAvailabilityResponse
    {
        [JsonProperty(PropertyName = "available")]
        public bool MigrationAvailable { get; set; }
    }
}

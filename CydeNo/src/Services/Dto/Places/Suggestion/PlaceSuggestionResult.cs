using System.Runtime.Serialization;

namespace CydeNo.Services.Dto.Places.Suggestion
{
    /// <summary>
    /// The class dexribe data coming from the service
    /// </summary>
    [DataContract(Name = "PlaceSearchSuggestion")]
    public class PlaceSuggestionResult
    {
        /// <summary>
        /// Suggestion strings in service order. Null when the response has no "suggestions" field.
        /// </summary>
        [DataMember(Name = "suggestions")]
        public string[] Suggestions { get; set; }
    }
}

/*
 * Carries the destination for the walk guidance page. The walk guidance mapper creates it with a
 * search result whose location comes from the link and whose title is optional.
 */
using System.Runtime.Serialization;
using CydeNo.Services.Entities.Place;
using CydeNo.Services;

namespace CydeNo.Navigation
{
    /// <summary>
    /// Represents the navigation message sends when navigate to WalkGuidance page 
    /// </summary>
    [DataContract(Name = "WalkGuidanceNavigationMessage")]
    public class WalkGuidanceNavigationMessage : NavigationMessage
    {
        public WalkGuidanceNavigationMessage(SearchResult destination)
            : base(NavigationMessageType.WalkGuidance)
        {
            Destination = destination;
        }

        [DataMember(Name = "destination")]
        public SearchResult Destination { get; set; }
    }
}

/*
 * Holds the data for opening the guide view for one place: the place, an optional editorial
 * content item and the initially selected index, which defaults to 0. The DataContract names, not
 * the property names, are the serialized keys.
 */
using System.Runtime.Serialization;
using CydeNo.Services.Entities.Place;
using CydeNo.Services;

namespace CydeNo.Navigation
{
    /// <summary>
    /// Represents the Message sends when navigate to the GuideView.
    /// </summary>
    [DataContract(Name = "GuideNavigationMessage")]
    public class GuideNavigationMessage : NavigationMessage
    {
        public GuideNavigationMessage(Place place, int selectedIndex = 0, EditorialContent primeContent = null) : base(NavigationMessageType.PlaceGuide)
        {
            Place = place;
            PrimeContent = primeContent;
            SelectedIndex = selectedIndex;
        }

        [DataMember(Name = "place")]
        public Place Place { get; set; }

        [DataMember(Name = "primecontent")]
        public EditorialContent PrimeContent { get; set; }

        [DataMember(Name = "selectedindex")]
        public int SelectedIndex { get; set; }
    }
}

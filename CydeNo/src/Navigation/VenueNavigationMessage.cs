/*
 * Carries the venue page state on top of a map list message built with the Venue type and a null
 * second argument: building id, selected space, its center, the selected category and the pivot
 * index. The KnownType attributes let DataContractSerializer handle the listed concrete types when
 * they appear in members declared with broader types, such as SelectedSpace typed as ISpace.
 */
using System.Runtime.Serialization;
using CydeNo.OneWorld.Venue.Dto;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents.Views;
using CydeNo.Services;

namespace CydeNo.Navigation
{
    /// <summary>
    /// Represents the Message sends when navigate to the VenuePage.
    /// </summary>
    [DataContract(Name = "VenueNavigationMessage")]
    [KnownType(typeof(Space))]
    [KnownType(typeof(CydeNo.OneWorld.Venue.ViewModels.FloorFacility))]
    [KnownType(typeof(CydeNo.OneWorld.Venue.ViewModels.Facility))]
	public class VenueNavigationMessage : MapListNavigationMessage
    {
        /// <summary>
        /// Leaves every venue field at its default, so SelectedPivotIndex is 0; the venue mapper
        /// sets only BuildingId afterwards.
        /// </summary>
        public VenueNavigationMessage(UIComponents.ExpandableComponentData expandableComponentData = null) : base(NavigationMessageType.Venue, null, expandableComponentData)
        {
        }

        public VenueNavigationMessage(string buildingId, ISpace selectedSpace, System.Device.Location.GeoCoordinate selectedCenter, Category selectedCategory, int selectedPivotIndex, UIComponents.ExpandableComponentData expandableComponentData) : base(NavigationMessageType.Venue, null, expandableComponentData)
        {
            BuildingId = buildingId;
            SelectedSpace = selectedSpace;
            SelectedCenter = selectedCenter;
            SelectedCategory = selectedCategory;
            SelectedPivotIndex = selectedPivotIndex;
        }

        [DataMember(Name = "building")]
        public string BuildingId { get; set; }

        [DataMember(Name = "space")]
        public ISpace SelectedSpace { get; set; }

        [DataMember(Name = "spaceCenter")]
        public System.Device.Location.GeoCoordinate SelectedCenter { get; set; }

        [DataMember(Name = "category")]
        public Category SelectedCategory { get; set; }

        [DataMember(Name = "selectedpivot")]
        public int SelectedPivotIndex { get; set; }
    }
}

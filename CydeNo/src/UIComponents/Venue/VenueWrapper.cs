/*
 * Links the map's venue layer to page navigation and to the app's suspend and resume cycle.
 * Selecting a building on the layer opens its venue page unless EnableVenuePageNavigation is
 * false. On deactivation the selected space or building is saved under one tombstone key. On
 * activation, if the layer holds no buildings, that object is read back, the key is cleared, and
 * the layer is asked to select it again. Both that restore and SelectBuilding keep
 * IsWaitingForVenueSelection set until the layer raises VenueSelected, whose handler clears the
 * flag and removes itself.
 */
using System;
using System.Linq;
using System.Windows;
using Microsoft.Phone.Shell;
using CydeNo.OneWorld.Venue.Controls;
using CydeNo.OneWorld.Venue.Dto;
using CydeNo.OneWorld.Venue.ViewModels;
using CydeNo.Services;
using CydeNo.UIComponents.Venue.Helpers;

namespace CydeNo.UIComponents.Venue
{
    public class VenueWrapper
    {
        readonly VenueCoreLayer venueLayer;

        /// <summary>
        /// Save, restore and clear all share this one key, so at most one venue selection is kept
        /// across a suspension.
        /// </summary>
        const string SelectedBuildingTombStoneId = "SelectedVenueBuilding";
        private bool enableVenuePageNavigation = true;

        public VenueWrapper()
        {
            // Requires MapService to have its map control and venue layer ready before this
            // wrapper is constructed.
            venueLayer = Services.MapService.Current.MapControl.Layers.VenueLayer;

            venueLayer.BuildingSelected += OnBuildingSelection;

            PhoneApplicationService.Current.Activated -= OnApplicationActivated;
            PhoneApplicationService.Current.Activated += OnApplicationActivated;
            PhoneApplicationService.Current.Deactivated -= OnApplicationDeactivated;
            PhoneApplicationService.Current.Deactivated += OnApplicationDeactivated;
            DataHelper.InitializeFacilityNames();
        }

        /// <summary>
        /// True between a SelectVenue request and the next VenueSelected event. SelectBuilding
        /// ignores requests while it is set.
        /// </summary>
        public bool IsWaitingForVenueSelection { get; private set; }

        public bool EnableVenuePageNavigation
        {
             get { return enableVenuePageNavigation; }
             set { enableVenuePageNavigation = value; }
        }

        void OnBuildingSelection(object sender, EventArgs e)
        {
            NavigateToVenuePage();
        }

        private void NavigateToVenuePage()
        {
            // If the user has tapped on a building marker, then we should navigate to the venue page for that building
            if (venueLayer.BuildingCollection.SelectedBuilding != null &&
                venueLayer.BuildingCollection.SelectedBuilding.Building != null &&
                EnableVenuePageNavigation)
            {
                // The building's Id is appended directly as the buildingId query value of the
                // venue page URI.
                Application.Current.Navigate(new Uri("/CydeNo;component/UIProcess/VenuePage.xaml?buildingId=" + venueLayer.BuildingCollection.SelectedBuilding.Building.Id, UriKind.RelativeOrAbsolute));
            }
        }

       /// <summary>
       /// Stores the selected space when there is one and otherwise the whole building. With no
       /// selection the key is cleared, so an older venue is not restored. Exceptions are swallowed
       /// and do not leave this handler.
       /// </summary>
       void OnApplicationDeactivated(object sender, DeactivatedEventArgs e)
       {
           try
           {
               if (this.venueLayer.BuildingCollection != null)
               {
                   if (this.venueLayer.BuildingCollection.SelectedBuilding != null &&
                       this.venueLayer.BuildingCollection.SelectedBuilding.Building != null)
                   {
                       var building = this.venueLayer.BuildingCollection.SelectedBuilding;
                       // tombstone the venue object
                       var objectToTombstone = building.SelectedSpace != null ? building.SelectedSpace.ToVenueObject(building.Building.Id, building.Building.BoundingBox) : building.Building.ToVenueObject();
                       Storage.SetTombstoneKey(SelectedBuildingTombStoneId, objectToTombstone);
                   }
                   else
                   {
                       Storage.ClearTombstoneKey(SelectedBuildingTombStoneId);
                   }
               }
           }
           catch (Exception)
           {
           }
       }

       void OnApplicationActivated(object sender, ActivatedEventArgs e)
       {
           try
           {
               // Restores only when the collection holds no buildings. The key is cleared right
               // after it is read, so each saved value is used at most once.
               if (this.venueLayer.BuildingCollection != null && !this.venueLayer.BuildingCollection.Buildings.Any())
               {
                   // try restoring the venue object
                   var objectFromTombstone = Storage.GetTombstoneValue<VenueObject>(SelectedBuildingTombStoneId, null);

                   // Clear the tombstone data;
                   Storage.ClearTombstoneKey(SelectedBuildingTombStoneId);

                   if (objectFromTombstone != null)
                   {
                       // Removing the handler before adding it keeps a single subscription, even
                       // if activation repeats before VenueSelected fires.
                       this.venueLayer.BuildingCollection.VenueSelected -= OnVenueSelected;
                       this.venueLayer.BuildingCollection.VenueSelected += OnVenueSelected;

                       this.IsWaitingForVenueSelection = true;
                       this.venueLayer.BuildingCollection.SelectVenue(objectFromTombstone);
                   }
               }
           }
           catch (Exception)
           {
           }
       }

        /// <summary>
        /// Selects the building a venue link names ("/Venue?buildingId=..."), as a restore does: the
        /// venue page waits for the selection, which the layer applies once the building is loaded.
        /// </summary>
        public void SelectBuilding(string buildingId)
        {
            // A null id or an already pending selection ends the call with no effect, so a request
            // made before VenueSelected arrives is dropped.
            if (buildingId == null || this.IsWaitingForVenueSelection)
            {
                return;
            }

            this.venueLayer.BuildingCollection.VenueSelected -= OnVenueSelected;
            this.venueLayer.BuildingCollection.VenueSelected += OnVenueSelected;

            this.IsWaitingForVenueSelection = true;
            // Only BuildingId is filled in, and the rest of the VenueObject keeps its default
            // values.
            this.venueLayer.BuildingCollection.SelectVenue(new VenueObject { VenueData = new VenueData { BuildingId = buildingId } });
        }

        private void OnVenueSelected(object sender, VenueSelectedEventArgs e)
        {
            // Unsubscribes itself, so only the first VenueSelected after a request is handled
            // here.
            this.venueLayer.BuildingCollection.VenueSelected -= this.OnVenueSelected;
            this.IsWaitingForVenueSelection = false;
        }
    }
}

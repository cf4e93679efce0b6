/*
 * Opens the large map view for the place held by a PlacesViewModel, deciding which info bubble
 * data to carry over and which page to show. It reuses the bubble already on the map when that
 * bubble describes the same place. Otherwise it builds fresh data from ad, Pt, favorite or plain
 * place data, and it strips the marker image in several cases. It then goes to the venue page when
 * a building is selected in the venue layer, or back to or onto the main map when there is no
 * nearby result key, or else to the search page with the nearby results. Last, it resets the map
 * to north up, passes analytics data to the inherited two-argument Execute and clears the reentry
 * flag.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Maps.Controls;
using Microsoft.Phone.Shell;
using CydeNo.Map;
using CydeNo.Navigation;
using CydeNo.OneWorld;
using CydeNo.OneWorld.Venue.Controls;
using CydeNo.OneWorld.Venue.ViewModels;
using CydeNo.Services.Analytics;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents;
using CydeNo.UIComponents.InfoBubble.Data;
using CydeNo.UIComponents.MapEngines.Layers;
using CydeNo.UIComponents.MapEngines.NMAA;
using CydeNo.UIComponents.Routes;
using CydeNo.UIProcess.Commands;
using CydeNo.UIProcess.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CydeNo.UIComponents.Helper;
using CydeNo.Services;
using MapResolveCompletedEventArgs = CydeNo.OneWorld.MapResolveCompletedEventArgs;
using MapControl = CydeNo.UIComponents.MapControl;
using PlaceInfoBubbleData = CydeNo.UIComponents.InfoBubble.Data.PlaceInfoBubbleData;

namespace CydeNo.UIProcess.Commands
{
    internal class MapCommand : AnalyticsCommand
    {
        private readonly PlacesViewModel viewModel;
        /// <summary>
        /// Guards against reentry while Execute runs: it is set true after validation and false at
        /// the end.
        /// </summary>
        private bool isExecuting = false;

        public MapCommand(PlacesViewModel model)
        {
            viewModel = model;
        }

        public override void Execute(object parameter)
        {
            // Tracking is switched off before validation, so this happens even when the command
            // returns early.
            MapService.Current.IsMapTracking = false;

            MapControl mapControl = MapService.Current.MapControl;
            PlacesViewModel placeViewModel = viewModel;

            // A missing map control, view model, place or known location ends the command without
            // navigating.
            if (isExecuting || (mapControl == null || placeViewModel == null || placeViewModel.Place == null || placeViewModel.Place.Location == null || placeViewModel.Place.Location.IsUnknown))
            {
                isExecuting = false;
                return;
            }

            isExecuting = true;
            Place place = placeViewModel.Place;

            // This block ensures that whatever data is shown on the bubble, remains there when showing in
            // the large map view
            IFlippable currentBubbleData = mapControl.InfoBubbleData;

            var parameters = new Dictionary<object, object>()
            {
                { AnalyticsService.HACObjectKeys.Place, place }
            };

            var appFrame = Application.Current.GetRootFrame();
            LocationRectangle bound = place.BoundingBox;
            BuildingCollection buildingCollection = null;
            // For a venue with a non-empty space id, the bounds become a rectangle built from the
            // bounding box with the venue layer's maximum zoom width and height in degrees. The
            // building collection is taken from the venue layer only when the frame's back stack
            // is empty, so with pages behind the current one no venue navigation happens.
            if (place.IsVenue)
            {
                // If it's not a space, hence its a building.
                bound = string.IsNullOrEmpty(place.VenueData.SpaceId) ?
                    bound :
                    place.BoundingBox.CreateMaxSizeRect(VenueCoreLayer.MaxZoomWidthInDegrees, VenueCoreLayer.MaxZoomHeightInDegrees);

                // Check if were trying to go to MapPage from DetailsPage
                // If not from there, the map control's venue layer should not be null
                buildingCollection = !(appFrame.BackStack.Any()) && mapControl.Layers.VenueLayer != null && mapControl.Layers.VenueLayer.BuildingCollection != null ? mapControl.Layers.VenueLayer.BuildingCollection : null;
            }

            // Figure out what we should put in the info bubble based on:
            //      - number of available bubbles in our application influencing the pin
            //      - original place is changing
            IFlippable dataToShow = null;
            // Only place, route flag and RevGeo bubbles can be reused; a RevGeo bubble is skipped
            // for a my-position place, which the next branch handles.
            if (currentBubbleData is PlaceInfoBubbleData || currentBubbleData is RouteFlagData || (currentBubbleData is RevGeoInfoBubbleData && !place.IsMyPosition))
            {
                // Checking if the same as what's already there.
                SearchResult result = null;
                PlaceInfoBubbleData placeInfoBubbleData = currentBubbleData as PlaceInfoBubbleData;
                if (placeInfoBubbleData != null)
                {
                    result = placeInfoBubbleData.SearchResult;
                }
                else if (currentBubbleData is RouteFlagData)
                {
                    result = ((RouteFlagData)currentBubbleData).SearchResult;
                }
                else
                {
                    // For a RevGeo bubble, the bubble data is rebuilt from the place and keeps the
                    // old non-empty description. A SearchResult made from its title and location
                    // is then used for the comparison below.
                    string description = ((RevGeoInfoBubbleData)currentBubbleData).Description;
                    place.UpdateDistanceThroughBinding();
                    currentBubbleData = place.GetPlaceInfoBubbleData();
                    var toUpdate = currentBubbleData as PlaceInfoBubbleData;
                    if (toUpdate != null && !string.IsNullOrEmpty(description))
                    {
                        toUpdate.Description = description;
                    }

                    result = new SearchResult
                    {
                        Title = currentBubbleData.Title,
                        Location = currentBubbleData.Location
                    };
                }

                // Reuse needs equality with the place and excludes AdPlace; reused data only takes
                // the place's current title.
                if (result != null && result.Equals(place) && !(place is AdPlace))
                {
                    // If it's the same, reuse and replace title with the new one.
                    dataToShow = currentBubbleData;
                    dataToShow.Title = place.PlaceTitle;
                }
            }
            
            // When reuse fails, a my-position place shown in a my-position bubble gets freshly
            // built data with an updated distance.
            if (dataToShow == null && currentBubbleData is MyPositionInfoBubbleData && place.IsMyPosition)
            {
                place.UpdateDistanceThroughBinding();
                dataToShow = place.GetPlaceInfoBubbleData();
            }

            // Ad data is sought first on the current bubble, then among the pin layer's map
            // objects, and is then built from the AdPlace's own bubble data or its place data.
            if (dataToShow == null)
            {
                // If we didn't get a data to show, let's create one.
                if (placeViewModel.Message != null && placeViewModel.Message.Result is AdPlace)
                {
                    // If we come from AdsInfoBubble, check if the AdsInfoBubbleData is already visible in the map control
                    // Otherwise, create information according to the About URL or the information in AdPlace.
                    dataToShow = currentBubbleData is AdsInfoBubbleData ? currentBubbleData : AppLayers.PinLayer.MapObjects.OfType<AdsInfoBubbleData>().FirstOrDefault();
                    if (dataToShow == null)
                    {
                        var ad = placeViewModel.Message.Result as AdPlace;
                        dataToShow = ad.InfoBubbleData ?? ad.GetPlaceInfoBubbleData();
                    }

                    // The place's location is overwritten with the bubble location, so the centers
                    // used below follow the ad bubble rather than the original place.
                    if (dataToShow != null)
                    {
                        // Make sure the location is updated : it doesn't correspond to the original place anymore.
                        place.Location = dataToShow.Location;
                    }
                }
                else if (currentBubbleData is PtInfoBubbleData)
                {
                    // Pt bubble data already shown is kept unchanged.
                    dataToShow = currentBubbleData;
                }
                else if (place.IsFavorite)
                {
                    var favLayer = AppLayers.FavoritesLayer;
                    // A missing favorites layer counts as PoiMode false.
                    dataToShow = place.GetFavoriteInfoBubbleData((favLayer == null) ? false : favLayer.PoiMode);
                }
                else
                {
                    // If this is a standard NMX data
                    place.UpdateDistanceThroughBinding();
                    dataToShow = place.GetPlaceInfoBubbleData();
                }
            }

            BubbleMarker currentPin = dataToShow as BubbleMarker;
            BubbleMarker previousBubbleSelected = currentBubbleData as BubbleMarker;

            // The marker image is removed when the view model has no map marker, when the place is
            // pan-and-scan but not a favorite, or when the previous marker had no image data. For
            // example, a non-favorite pan-and-scan place always loses its image.
            if (currentPin != null && 
                (!placeViewModel.HasMapMarker || 
                (placeViewModel.IsPanAndScanPlace == true && place.IsFavorite == false) ||
                (previousBubbleSelected != null && 
                ((previousBubbleSelected.MarkerImage == null || previousBubbleSelected.MarkerImage.ImageData == null || previousBubbleSelected.MarkerImage.ImageData.Data == null)))))
            {
                currentPin.MarkerImage = null;
                dataToShow = currentPin;
            }

            // A selected building needs buildingCollection, which exists only for venues with an
            // empty back stack. The venue page then receives the building id, the selected space
            // and the widened bounds.
            if (buildingCollection != null && buildingCollection.SelectedBuilding != null && buildingCollection.SelectedBuilding.Building != null)
            {
                // Remove the marker so the extruded building with its marker will rendered
                if (currentPin != null)
                {
                    currentPin.MarkerImage = null;
                    dataToShow = currentPin;
                }

                NavigationMessage.Current = new VenueNavigationMessage { 
                    MessageType = NavigationMessageType.ViewMap,
                    ZoomLevel = CydeNo.OneWorld.Map.DefaultZoom, 
                    Center = place.Location, 
                    BoundingBox = bound, 
                    InfoBubbleData = dataToShow, 
                    BuildingId = buildingCollection.SelectedBuilding.Building.Id,
                    SelectedSpace = buildingCollection.SelectedBuilding.SelectedSpace
                };

                Application.Current.RemoveCurrentPageAfterNavigation();
                Application.Current.Navigate(new Uri("/CydeNo;component/UIProcess/VenuePage.xaml", UriKind.RelativeOrAbsolute));
            }
            //if it's not search page, we need to determine which page to go to.
            else if (string.IsNullOrEmpty(placeViewModel.NearbyPageResultKey))
            {
                // The bottom component starts closed and not user-interacted; stored state is
                // cleared before the message is set.
                var mapMessage = new MapListNavigationMessage(NavigationMessageType.ViewMap, null, false, CydeNo.OneWorld.Map.DefaultZoom, place.Location, bound, dataToShow, new ExpandableComponentData { IsOpen = false, IsUserInteracted = false });
                Storage.SetState(null);
                NavigationMessage.Current = mapMessage;
                // Going back is preferred; only when GoBack returns false does the command
                // navigate to the main page fresh, with map interaction flagged.
                if (!Application.Current.GoBack())
                {

                    MapService.Current.MapInteractionDetected = true;
                    appFrame.Navigate(new Uri("/CydeNo;component/UIProcess/Main.xaml", UriKind.Relative));
                }
            }
            else
            {
                // The search branch adds ShowNearbyOnSearchPage to the analytics data, which is
                // sent at the end.
                parameters.Add(AnalyticsService.HACObjectKeys.ShowNearbyOnSearchPage, true);
                // The title is unescaped and then escaped, so an already escaped title is not
                // escaped twice; for example, "a%20b" stays "a%20b" rather than becoming
                // "a%2520b".
                NavigationMessage.Current = new SearchNavigationMessage(
                        i18n.LocalizedResourceStrings.SEARCH_NEARBY_PLACES.ToUpper(),
                        Uri.EscapeDataString(Uri.UnescapeDataString(placeViewModel.NearbyTitle)),
                        placeViewModel.NearbyPlaceResults)
                {
                    Center = place.Location,
                    BoundingBox = place.BoundingBox,
                    ZoomLevel = CydeNo.OneWorld.Map.DefaultZoom,
                    InfoBubbleData = dataToShow,
                    ArData = new UIComponents.LiveSight.ArData
                    {
                        InArMapMode = false,
                        StartInArMapMode = false,
                        UseAroundMeRequest = false
                    },    
                };

                Application.Current.Navigate(new Uri("/CydeNo;component/UIProcess/SearchPage.xaml", UriKind.RelativeOrAbsolute));
                App app = Application.Current as App;
                if(app != null)
                {
                    // The back stack is cleared after the search page navigation is requested, and
                    // only when the application object is App.
                    app.ClearBackStack(true);  
                }
            }

            // Reset device orientation
            if (mapControl != null)
            {
                // The heading is set to 0 now, and again after the next ResolveCompleted if the
                // map is still not north up.
                mapControl.ResetToNorthUp();
                MapService.Current.MapControl.Heading = 0;
                EventHandler<MapResolveCompletedEventArgs> handler = null;
                // The handler removes itself on its first call, so it acts once per Execute.
                handler = (s, a) =>
                {
                    // Unhook ResolveCompleted to prevent lingering events
                    MapService.Current.MapControl.ResolveCompleted -= handler;

                    if (!MapService.Current.MapControl.IsNorthUp)
                    {
                        MapService.Current.MapControl.Heading = 0;
                    }
                };
                // Hook ResolveCompleted
                MapService.Current.MapControl.ResolveCompleted += handler;
            }

            // Analytics data is sent last, after navigation has been requested, and then the
            // reentry flag is cleared.
            Execute(parameter, parameters);
            isExecuting = false;
        }
    }
}

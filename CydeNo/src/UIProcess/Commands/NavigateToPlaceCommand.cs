/*
 * Builds a place details navigation message from a valid SearchResult parameter, sends analytics
 * data through the inherited two-argument Execute, stores the message as the current navigation
 * message and navigates to the place details page. When the constructor model is a
 * PlacesViewModel, the message gets a nearby key, a title and recommended places. When the model
 * is a DirectionsViewModel, it gets the directions start and end instead. The place's own address
 * serves as a fallback nearby title, and a model of any other type adds nothing.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CydeNo.Common;
using CydeNo.Navigation;
using CydeNo.Navigation.Mapper;
using CydeNo.OneWorld;
using CydeNo.Services.Analytics;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents;
using CydeNo.UIComponents.MapEngines.Layers;
using CydeNo.UIComponents.MapEngines.NMAA;
using CydeNo.UIProcess.ViewModels;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using System.ComponentModel;
using CydeNo.Map;
using Microsoft.Phone.Maps.Controls;
using Windows.System;
using CydeNo.UIComponents.InfoBubble.Data;
using CydeNo.i18n;
using CydeNo.Location;
using CydeNo.OneWorld.Venue.ViewModels;
using CydeNo.OneWorld.Venue.Controls;
using CydeNo.Services;
using CydeNo.OneWorld.Venue.Dto;
using CydeNo.UIComponents.Routes;
using CydeNo.UIComponents.Helper;
using System.Windows.Media.Animation;

namespace CydeNo.UIProcess.Commands
{
    // This command handles the navigation to a places 'details' page. The details 
    // are representated by instances of the 'PlacesViewModel' class which is initialized
    // through this command. 
    //
    // The 'PlacesViewModel' class can be initialized either from a 'SearchResult' instance
    // passed to the 'Execute' method of this command (i.e. parameter) or from a model which 
    // is passed to the constructor of this command.
    public class NavigateToPlaceCommand : AnalyticsCommand
    {
        private readonly AnalyticsService.ActionContext context;
        /// <summary>
        /// Only PlacesViewModel and DirectionsViewModel instances are read; any other object is
        /// ignored.
        /// </summary>
        private readonly INotifyPropertyChanged model;
        /// <summary>
        /// This flag and addToRecents are passed unchanged into every details message.
        /// </summary>
        private readonly bool showNearby;
        private readonly bool addToRecents;

        public NavigateToPlaceCommand(AnalyticsService.ActionContext context, INotifyPropertyChanged model = null, bool showNearby = true, bool addToRecents = true)
        {
            this.context = context;
            this.model = model;
            this.showNearby = showNearby;
            this.addToRecents = addToRecents;
        }

        public override void Execute(object parameter)
        {
            SearchResult result = parameter as SearchResult;

            // An invalid or non-SearchResult parameter ends the command before any analytics data
            // is sent.
            if (result == null || result.IsInvalid)
            {
                return;
            }

            PlaceDetailsNavigationMessage message = CreateNavigationMessage(result);

            if (message == null)
            {
                return;
            }

            var dictionary = new Dictionary<object, object>()
            {
                { AnalyticsService.HACObjectKeys.SearchResult, result },
                { AnalyticsService.HACObjectKeys.Context, this.context }
            };

            Execute(parameter, dictionary);
            NavigationMessage.Current = message;
            // Each navigation carries a new escaped GUID as tombstoneId, so opening the same place
            // twice gives two distinct URIs.
            Application.Current.Navigate(new Uri(string.Format("/CydeNo;component/UIProcess/PlaceDetailsPage.xaml?tombstoneId=" + Uri.EscapeDataString(Guid.NewGuid().ToString())), UriKind.RelativeOrAbsolute));
        }

        private PlaceDetailsNavigationMessage CreateNavigationMessage(SearchResult place)
        {
            if (place == null || place.IsInvalid)
            {
                return null;
            }

            // Construct details message
            PlaceDetailsNavigationMessage detailsMessage = new PlaceDetailsNavigationMessage(place, showNearby, addToRecents)
            {
                IsTitleOverriden = place.HasOverridenTitle || place.IsMyPosition
            };

            // Provide additional nearby and directions information based on the given model.
            if (model is PlacesViewModel)
            {
                // NearbyKey prefers the model place's id; when that id is empty it uses NearbyKey,
                // then the view bounds text, and the chosen value is URI-escaped.
                PlacesViewModel placesViewModel = model as PlacesViewModel;
                detailsMessage.NearbyKey = Uri.EscapeDataString(string.IsNullOrEmpty(placesViewModel.Place.Id) ? placesViewModel.NearbyKey ?? placesViewModel.ViewBounds.ToString() : placesViewModel.Place.Id);
                detailsMessage.NearbyTitle = Uri.EscapeDataString(placesViewModel.Place.PlaceTitle ?? string.Empty);

                // With an empty title, the first formatted address line is used, cleaned up and
                // with its newlines turned into spaces.
                if (string.IsNullOrEmpty(detailsMessage.NearbyTitle) && placesViewModel.Place.Address != null)
                {
                    detailsMessage.NearbyTitle = Uri.EscapeDataString(AddressHelper.CleanupFormattedAddress(placesViewModel.Place.Address.GetFormattedAddress("PlacesHeaderAddress")[0]).Replace('\n', ' '));
                }

                if (placesViewModel.PlacesRecommended != null)
                {
                    // Recommended places are copied into a new array, so later changes to the
                    // collection do not reach the message.
                    var nearbyResults = new SearchResult[placesViewModel.PlacesRecommended.Count];
                    placesViewModel.PlacesRecommended.CopyTo(nearbyResults, 0);
                    detailsMessage.NearbyPlaces = nearbyResults;
                }
            }

            // This runs for any model: when no title has been set yet, the parameter place's own
            // address supplies one.
            if (string.IsNullOrEmpty(detailsMessage.NearbyTitle) && place.Address != null)
            {
                detailsMessage.NearbyTitle = Uri.EscapeDataString(AddressHelper.CleanupFormattedAddress(place.Address.GetFormattedAddress("PlacesHeaderAddress")[0]).Replace('\n', ' '));
            }

            if (model is DirectionsViewModel)
            {
                var routesViewModel = model as DirectionsViewModel;
                // The directions start and end are copied into the message's origin and
                // destination.
                detailsMessage.DirectionsOrigin = routesViewModel.Start;
                detailsMessage.DirectionsDestination = routesViewModel.End;
            }

            // Get details places can be displayed in the info bubble (in map collection mode) instead
            // of the details place. This is implemented to satisfy user requests/needs.
            if (MapService.Current.MapControl.InfoBubbleMode == InfoBubbleMode.Collection)
            {
                // In collection info bubble mode, the details page is forced into pan-and-scan.
                detailsMessage.ForceAsPanAndScan = true;
            }

            return detailsMessage;
        }
    }
}

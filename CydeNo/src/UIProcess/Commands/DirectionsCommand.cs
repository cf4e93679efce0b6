/*
 * Resolves a place either from the bound places view model or from the command parameter, then
 * builds a directions navigation message whose origin, destination and message type depend on the
 * action type. Before building it, it hides the current page's application bar, closes the map
 * info bubble and passes analytics data to the inherited two-argument Execute. Route mode comes
 * from the directions view model when smart routing is off, otherwise from a stored directions
 * message. The message then either refreshes an open Directions page in place, or is stored as the
 * current navigation message before navigating to the directions page.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CydeNo.Navigation;
using CydeNo.Services.Analytics;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents;
using CydeNo.UIComponents.MapEngines.Layers;
using CydeNo.UIComponents.MapEngines.NMAA;
using CydeNo.UIProcess.ViewModels;
using Microsoft.Phone.Tasks;
using CydeNo.Map;
using Microsoft.Phone.Controls;
using Windows.System;
using CydeNo.i18n;
using CydeNo.Location;
using CydeNo.UIComponents.Routes;
using CydeNo.OneWorld;
using CydeNo.Services;
using CydeNo.Venue;
using CydeNo.Navigation.Mapper;

namespace CydeNo.UIProcess.Commands
{
    // This is a multi-purpose command class for directions related tasks from the 'PlacesViewModel' 
    // selection context. This command will set the 'DirectionsDestination' property of the places model
    // and then navigate to the 'DirectionsPage'. The 'Execute' method of this command can be overriden
    // by the caller when the parameter passed in is a 'SearchResult' instance.
    internal class DirectionsCommand : AnalyticsCommand
    {
        /// <summary>
        /// Null when the DirectionsViewModel constructor is used; Execute then takes the place from
        /// its parameter and cannot supply a stored origin or destination.
        /// </summary>
        private readonly PlacesViewModel viewModel;
        /// <summary>
        /// Set only by the second constructor; when present and smart routing is off, its current
        /// mode decides the route mode.
        /// </summary>
        private readonly DirectionsViewModel directionsModel;
        /// <summary>
        /// Decides which end of the route the place fills: DirectionsOrigin opens the route picker,
        /// and every other value views a route.
        /// </summary>
        private readonly ActionType actionType;
        private readonly AnalyticsService.ActionContext context;
        public DirectionsCommand(AnalyticsService.ActionContext context, PlacesViewModel model = null, ActionType actionType = ActionType.DirectionsDestination)
        {
            this.viewModel = model;
            this.actionType = actionType;
            this.context = context;
        }

        public DirectionsCommand(AnalyticsService.ActionContext context, DirectionsViewModel directionsModel, ActionType actionType = ActionType.DirectionsDestination)
        {
            this.viewModel = null;
            this.actionType = actionType;
            this.context = context;
            this.directionsModel = directionsModel;
        }

        public override void Execute(object parameter)
        {
            SearchResult place;

            // If PlaceaViewModel is not set, then place will have to be provided as a parameter
            if (viewModel == null)
            {
                // Any parameter that is not a SearchResult ends the command silently.
                place = parameter as SearchResult;

                if (place == null)
                {
                    return;
                }
            }
            // Get place from model
            else
            {
                place = viewModel.Place;
            }

            // Ensure proper state
            if (place == null || place.Location == null || place.Location.IsUnknown)
            {
                // A place without a known location cannot be routed, so nothing is hidden, closed
                // or navigated.
                return;
            }

            PhoneApplicationPage currentPage = Application.Current.GetCurrentPage();

            if (currentPage == null)
            {
                // Without a current page there is no application bar to hide and no page to
                // navigate from.
                return;
            }

            if (currentPage.ApplicationBar != null)
            {
                currentPage.ApplicationBar.IsVisible = false;
            }

            MapService.Current.CloseInfoBubble(false);

            // IsDirectionsDestination is true for DirectionsDestination and
            // DirectionsDestinationFromMyPosition, and false for DirectionsOrigin and any other
            // value.
            var parameters = new Dictionary<object, object>()
            {
                { AnalyticsService.HACObjectKeys.SearchResult, place},
                { AnalyticsService.HACObjectKeys.Context, this.context },
                { AnalyticsService.HACObjectKeys.IsDirectionsDestination, actionType == ActionType.DirectionsDestination || actionType == ActionType.DirectionsDestinationFromMyPosition }
            };

            // The analytics call happens before the message is built and before any navigation.
            Execute(parameter, parameters);

            NavigationMessageType messageType = NavigationMessageType.ViewRoute;

            SearchResult destination;
            SearchResult origin;

            switch (actionType)
            {
                // The place becomes the start, and the destination already chosen in the places
                // view model is kept; without a view model the destination is null.
                case ActionType.DirectionsOrigin:
                    messageType = NavigationMessageType.RoutePicker;
                    origin = place;
                    destination = (viewModel == null) ? null : viewModel.DirectionsDestination;
                    break;
                // The origin is always the device position, ignoring any origin stored in the view
                // model.
                case ActionType.DirectionsDestinationFromMyPosition:
                    destination = place;
                    origin = MapsLocationWatcher.GetMyPositionResult();
                    break;
                // With a view model, its stored origin wins and the device position fills in when
                // that origin is null; without one the origin is null. For example,
                // DirectionsDestination with no stored origin routes from my position to the
                // place.
                default:
                    destination = place;
                    origin = (viewModel != null) ? (viewModel.DirectionsOrigin ?? MapsLocationWatcher.GetMyPositionResult()) : null;
                    break;
            }

            // Stored state is read as a map message; the directions cast succeeds only when it was
            // a directions message, which supplies the fallback route mode.
            var currentViewmodel = Storage.GetState() as  MapNavigationMessage;
            DirectionsNavigationMessage tempMessage = currentViewmodel as DirectionsNavigationMessage;

            //Set the DirectionsMode only from ButtomSheet arrow button when  UseSmartRouting is False
            RouteOptions Options = null;

            // Only the mode is copied into a fresh RouteOptions; when neither source applies,
            // Options stays null.
            if (directionsModel != null && !(directionsModel.UseSmartRouting))
            {
                Options = new RouteOptions()
                {
                    Mode = (directionsModel.CurrentMode)
                };
            }
            else if (tempMessage != null && tempMessage.Options != null) 
            {
                Options = new RouteOptions()
                {
                    Mode = (tempMessage.Options.Mode)
                };
            }

            NavigationMessageType tempMessageType = messageType;
            SearchResult destinationtemp = destination;
            DirectionsNavigationMessage directionsMessage = new DirectionsNavigationMessage(tempMessageType, destinationtemp, Options, origin, null);

            // Handle state copying in the directions template
            Directions directionsTemplate = Application.Current.GetCurrentPage() as Directions;
            // Copying is skipped when the current page is a Directions page, which is refreshed in
            // place below instead.
            if (currentViewmodel != null && directionsTemplate == null)
            {
                currentViewmodel.CopyTo(directionsMessage, true);
            }

            // When entered through a protocol or a tile, center the map on the destination
            if (NokiaUriMapper.EntryPoint == AppEntrypoint.Protocol || NokiaUriMapper.EntryPoint == AppEntrypoint.Tile)
            {
                // This is assigned after the state copy, so on protocol or tile entry the
                // destination's location is the message's final center.
                if (destination != null && destination.Location != null && !destination.Location.IsUnknown)
                {
                    directionsMessage.Center = destination.Location;
                }
            }

            if (directionsTemplate != null)
            {
                // Navigate within current instance. We'll refresh in place.
                directionsTemplate.HandleNavigationMessage(directionsMessage, true, false);
            }
            else
            {
                // Navigate a new DirectionsPage
                NavigationMessage.Current = directionsMessage;
                // The message travels through NavigationMessage.Current, set just above; the URI
                // carries no query parameters.
                Application.Current.Navigate(new Uri("/CydeNo;component/UIProcess/DirectionsPage.xaml", UriKind.RelativeOrAbsolute));
            }
        }
    }
}

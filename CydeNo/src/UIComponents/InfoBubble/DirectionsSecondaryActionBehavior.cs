using System;
using System.Windows;
using System.Windows.Controls;
using CydeNo.OneWorld;
using CydeNo.Services;
using CydeNo.Services.Analytics;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents.Helper;
using CydeNo.UIComponents.InfoBubble.Data;
using CydeNo.UIComponents.Routes;
using CydeNo.UIProcess;
using CydeNo.UIProcess.Commands;
using CydeNo.Navigation;
using Microsoft.Phone.Maps.Controls;
using CydeNo.i18n;
using System.Collections.Generic;
using PlaceInfoBubbleData = CydeNo.UIComponents.InfoBubble.Data.PlaceInfoBubbleData;

namespace CydeNo.UIComponents.InfoBubble
{
    /// <summary>
    /// Secondary action behavior defining secondary action in a info bubble which opens the directions page
    /// </summary>
    public class DirectionsSecondaryActionBehavior : SecondaryActionBehavior
    {
        /// <summary>
        /// Stores the icon that for the secondary action
        /// </summary>
        private const string IconPath = "/CydeNo;component/Images/Routing/get_directions_icon.png";

        /// <summary>
        /// The action control, defines a custom control with defined icon and defined user actions like tap & hold events
        /// </summary>
        private readonly SecondaryActionControl actionControl;

        /// <summary>
        /// Initializes a new instance of the DirectionsSecondaryActionBehavior class.
        /// </summary>
        public DirectionsSecondaryActionBehavior()
        {
            // IsEnabled is static, so constructing any instance switches the action back on for
            // every bubble, even after it was turned off globally.
            IsEnabled = true;
            this.actionControl = new SecondaryActionControl()
            {
                Visibility = Visibility.Collapsed,
                IconUri = new Uri(IconPath, UriKind.Relative)
            };
        }

        /// <summary>
        /// Sets whether this behavior is enabled (default is true)
        /// </summary>
        public static bool IsEnabled { get; set; }

        /// <summary>
        /// Gets a value indicating the action visibility for the specific bubble.
        /// </summary>
        public bool IsActionVisible
        {
            get
            {
                // When disabled globally, the action stays hidden whatever the bubble data is.
                if (!IsEnabled)
                {
                    return false;
                }

                var flippableData = BubbleData;
                // Maneuver, transit and venue space bubbles never offer directions, even with a
                // valid location and title.
                if (flippableData is ManeuverMarker
                    || flippableData is TransitMarkerData
                    || flippableData is OneWorld.Venue.Controls.InfoBubbles.SpaceInfoBubbleData)
                {
                    return false;
                }

                // A destination needs data, must not be the user's own position, and needs a valid
                // location and a real title; both localized "unknown place" strings count as no
                // title.
                return flippableData != null
                    && !(flippableData is OneWorld.MyPositionInfoBubbleData)
                    && !LocationHelper.IsLocationInvalid(flippableData.Location)
                    && !string.IsNullOrEmpty(flippableData.Title)
                    && !AppResources.PLACE_UNKNOWN_PLACE.Equals(flippableData.Title)
                    && !OneWorld.I18n.SdkResources.MAPSSDK_PLACE_UNKNOWN_PLACE.Equals(flippableData.Title);
            }
        }

        /// <summary>
        /// Called when this behavior is attached to the info bubble
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            // Visibility is set before the control joins the tree, so it never shows briefly for
            // data that should hide it.
            this.UpdateActionVisibility();

            // Removing before adding keeps a repeated attach from subscribing the tap handler
            // twice.
            this.actionControl.SecondaryActionTap -= this.OnSecondaryActionTap;
            this.actionControl.SecondaryActionTap += this.OnSecondaryActionTap;

            // Set Grid.Column of the action button... adds local column at the end. Beware: assumes no changes to number of columns during runtime
            Grid.SetColumn(this.actionControl, this.AddColumn());

            // AddColumn runs once per attach, so attaching again adds another column to the
            // bubble.
            this.AssociatedObject.RootContent.Children.Add(this.actionControl);

            // Removing before adding keeps both data handlers single even if the behavior is
            // attached more than once.
            this.DataChanging -= this.OnDataChanging;
            this.DataChanged -= this.OnDataChanged;

            this.DataChanging += this.OnDataChanging;
            this.DataChanged += this.OnDataChanged;

            // Runs the changed handler once for data that is already bound, so its title changes
            // are watched from the start.
            this.OnDataChanged(null, null);
        }

        /// <summary>
        /// Called when this behavior is detached from the info bubble
        /// </summary>
        protected override void OnDetaching()
        {
            if (this.actionControl != null)
            {
                this.actionControl.SecondaryActionTap -= this.OnSecondaryActionTap;

                if (this.AssociatedObject != null)
                {
                    this.AssociatedObject.RootContent.Children.Remove(this.actionControl);
                }

                // Refreshes visibility after removal while IsActionVisible still reads the current
                // data.
                this.UpdateActionVisibility();
            }

            this.DataChanging -= this.OnDataChanging;
            this.DataChanged -= this.OnDataChanged;

            // Drops the title subscription on the current data, since no DataChanging will arrive
            // after detaching.
            this.OnDataChanging(null, null);
            base.OnDetaching();
        }

        /// <summary>
        /// Updates whether the secondary action is visible or not
        /// </summary>
        private void UpdateActionVisibility()
        {
            this.actionControl.Visibility = this.IsActionVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Handles the on tap event for the action button
        /// </summary>
        private void OnSecondaryActionTap(object sender, SecondaryActionTapEventArgs args)
        {
            // Only place and position bubbles can become a destination; any other data leaves
            // result null and the tap does nothing.
            var bubbleData = BubbleData;
            if (bubbleData == null)
            {
                return;
            }

            SearchResult result = null;
            if (bubbleData is PlaceInfoBubbleData)
            {
                result = (bubbleData as PlaceInfoBubbleData).SearchResult;
            }
            else if (bubbleData is PositionInfoBubbleData)
            {
                var position = bubbleData as PositionInfoBubbleData;
                // A new SearchResult is built from the position bubble's address, distance,
                // location and title, because this bubble has none of its own.
                result = new SearchResult
                {
                    Address = position.Address,
                    Distance = position.Distance,
                    Location = position.Location,
                    Title = position.Title
                };
            }

            if (result == null)
            {
                return;
            }

            // An open directions page takes the route directly; otherwise a navigation to a new
            // directions page is issued.
            var directionsPage = ApplicationExtensions.GetCurrentPage(Application.Current) as Directions;

            if (directionsPage != null)
            {
                // The bubble is closed before the page handles the message, so it does not stay
                // over the map during routing.
                MapService.Current.CloseInfoBubble(false);

                // There is already an instance of the DirectionsPage
                directionsPage.HandleNavigationMessage(
                    new DirectionsNavigationMessage(NavigationMessageType.ViewRoute,
                                                    result,
                                                    (directionsPage.UseSmartRouting)
                                                        ? (RouteOptions)null
                                                        : new RouteOptions
                                                                {
                                                                    Mode = directionsPage.CurrentTransportMode
                                                                }),
                    getRoute: true);
            }
            else
            {
                // keepPage is false, so this navigation does not keep the current page.
                ContextChangeCommand command = new ContextChangeCommand(
                    "/CydeNo;component/UIProcess/DirectionsPage.xaml",
                    new DirectionsNavigationMessage(NavigationMessageType.ViewRoute, result),
                    keepPage: false,
                    entryPoint: AnalyticsService.EntryPoint.InfoBubble);

                // The command may come without CustomParams, so a dictionary is made here before
                // the analytics keys are added.
                if (command.CustomParams == null)
                {
                    command.CustomParams = new Dictionary<object, object>();
                }
                command.CustomParams.AddOrUpdate(AnalyticsService.HACObjectKeys.SearchResult, result);
                command.CustomParams.AddOrUpdate(AnalyticsService.HACObjectKeys.Context, AnalyticsService.ActionContext.map);
                // If we are here, it is assumed that it is directions and not any other flow that was launched from Map.
                command.CustomParams.AddOrUpdate(AnalyticsService.HACObjectKeys.IsDirectionsDestination, true);

                // No DirectionsPage is open atm, so issue a navigation
                command.Execute(null);
            }

            // Only places not yet in the recent list are added, so a repeated tap on one place
            // adds no duplicate.
            if (PlaceService.Current.GetRecentPlaceIndex(result) == -1)
            {
                // A result with no title but with an address gets its first formatted address line
                // as its title, with line breaks turned into spaces.
                if (string.IsNullOrEmpty(result.Title) && result.Address != null)
                {
                    // Copying into a new object leaves the SearchResult held by the bubble and the
                    // navigation message unchanged.
                    var updatedResult = new SearchResult();
                    result.Copy(updatedResult);
                    updatedResult.Title = AddressHelper.CleanupFormattedAddress(Address.GetFormattedAddress(result.Address, "PlacesHeaderAddress")[0]).Replace('\n', ' ');
                    result = updatedResult;
                }

                PlaceService.Current.AddRecentPlace(result);
            }
        }

        /// <summary>
        /// Handles the on data changing event
        /// </summary>
        private void OnDataChanging(object sender, EventArgs e)
        {
            // Unsubscribe from notification about changes to data properties that will affect visibility
            // of secondary action.
            var flippableData = this.BubbleData;
            if (flippableData != null)
            {
                // Removes the title handler from the data that is about to be replaced, so the old
                // data no longer updates this action.
                flippableData.TitleChanged -= this.OnBubbleDataTitleChanged;
            }
        }

        /// <summary>
        /// Handles the on data changed event
        /// </summary>
        private void OnDataChanged(object sender, EventArgs e)
        {
            // Subscribe to data property changes that will affect visibility of secondary action
            // Unsubscription is done at start of handler to OnDataChanging() event.
            var flippableData = this.BubbleData;
            if (flippableData != null)
            {
                // Removing first keeps the title handler single when this runs again for the same
                // data, as it does from OnAttached.
                flippableData.TitleChanged -= this.OnBubbleDataTitleChanged;
                flippableData.TitleChanged += this.OnBubbleDataTitleChanged;
            }

            this.UpdateActionVisibility();
        }

        /// <summary>
        /// Event raised when the bound data's title changes - update visibility.
        /// </summary>
        /// <param name="sender">The sender for title changed.</param>
        /// <param name="eventArgs">The event arguments for title changed.</param>
        private void OnBubbleDataTitleChanged(object sender, EventArgs eventArgs)
        {
            this.UpdateActionVisibility();
        }
    }
}

using System;
using System.Device.Location;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Drive.Common.Assets.i18n;
using Drive.Controls.Interfaces;
using Drive.Entities;
using Drive.FrameworkExtensions;
using Drive.Model;
using Drive.Presenters.Controls.Interfaces;
using Drive.Services;
using Drive.Services.Interfaces;
using Drive.Utils;
using Microsoft.Phone.Maps.Controls;
using Nokia.CALTATO;
using Nokia.CALTATO.Events;

namespace Drive.Presenters.Controls
{
    /// <summary>
    /// Presenter for driving panel
    /// </summary>
    public class ManeuverPanelPresenter : IManeuverPanelPresenter
    {
        #region Private fields

        /// <summary>
        /// Index of maneouver's icon for undefined maneouver.
        /// </summary>
        private const int UNDEFINED_ICON_INDEX = 0;
        /// <summary>
        /// Index of reroute maneouver's icon.
        /// </summary>
        private const int REROUTING_ICON_INDEX = -1;
        /// <summary>
        /// Index of destination icon.
        /// </summary>
        private const int DESTINATION_ICON_INDEX = 43;
        /// <summary>
        /// Will show meters up to this distance, after that it will be kilometer and then
        /// it will round to 1 decimal.
        /// </summary>
        private const int NEXT_MANEUVER_DISTANCE_RESOLUTION = 5;

        /// <summary>
        /// The maneuver panel view control this presenter uses.
        /// </summary>
        private readonly IManeuverPanel maneuverPanel;
        /// <summary>
        /// The guidance service.
        /// </summary>
        private readonly IGuidanceService guidance;
        /// <summary>
        /// Application settings service.
        /// </summary>
        private readonly IAppSettingsService appSettings;
        /// <summary>
        /// The positioning service.
        /// </summary>
        private readonly IPositioningService positioning;
        /// <summary>
        /// Previous maneuver
        /// </summary>
        private IManeuver previousManeuver;

        /// <summary>
        /// Slide out storyboard
        /// </summary>
        private Storyboard slideOutStoryboard;

        #endregion
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ManeuverPanelPresenter"/> class.
        /// </summary>
        /// <param name="maneuverPanel">The maneuver panel view.</param>
        public ManeuverPanelPresenter(IManeuverPanel maneuverPanel)
        {
            // The view is kept for the presenter's whole life; services are read once here, so
            // ApplicationContext.Services must be set up before construction.
            this.maneuverPanel = maneuverPanel;
            guidance = ApplicationContext.Services.Guidance;
            appSettings = ApplicationContext.Services.AppSettings;
            positioning = ApplicationContext.Services.Positioning;
        }

        #endregion
        #region Public methods

        /// <summary>
        /// Stops this instance.
        /// </summary>
        public void Stop()
        {
            // Unsubscribing first means no handler can refresh the panel after Stop; clearing
            // previousManeuver keeps the Maneuvers[1] fallback from firing on a stale maneuver
            // after a restart.
            UnsubscribeFromEvents();
            previousManeuver = null;
        }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public void Start()
        {
            // The panel is filled once before any event arrives, so it never shows empty values
            // while waiting for the first guidance or position event.
            RefreshManeuverPanelValues();
            SubscribeToEvents();
            // This runs after the refresh, so the maneuver cached by that first GetNextManeuver
            // call is dropped and the fallback stays off until a real maneuver has been seen.
            previousManeuver = null;
        }

        /// <summary>
        /// Refreshes the maneuver panel values.
        /// </summary>
        public void RefreshManeuverPanelValues()
        {
            
            // GetNextManeuver also updates previousManeuver, so every refresh changes the state
            // the next refresh's fallback depends on.
            IManeuver nextManeuver = GetNextManeuver();

            //next is destination, if we are not rerouting
            if (nextManeuver != null || guidance.Rerouting)
            {
                // While rerouting the maneuver may be null; each update method checks Rerouting
                // itself and shows the reroute icon and text.
                UpdateManeuverIcon(nextManeuver);
                UpdateNextStreetName(nextManeuver);
                UpdateNextManeuverDistance(nextManeuver);
            }
            else
            {
                // No next maneuver and no reroute means the route is finished, so the destination
                // flag and address replace the maneuver.
                UpdateManeuverIcon(DESTINATION_ICON_INDEX);
                var destination = ApplicationModel.Instance.SelectedDestination;
                maneuverPanel.NextStreetName = destination == null ? "" : destination.AddressTitle;
                // -1 is passed as a distance here; the value shown depends on how DistanceHelper
                // formats a negative distance.
                UpdateNextManeuverDistance(REROUTING_ICON_INDEX);
            }

            UpdateGpsState();
        }

        /// <summary>
        /// Slides out.
        /// </summary>
        /// <param name="duration">The duration.</param>
        public void SlideOut(double duration)
        {

            // A zero duration skips the storyboard and moves the panel straight to its end
            // position.
            if (duration != 0)
            {
                maneuverPanel.InitializeAnimation(DrawerMenuState.FullscreenMap, 0, duration, null);
                // Any running slide-out is stopped and dropped before a new one is built, so two
                // storyboards never drive the same animation.
                slideOutStoryboard = StopStoryboard(slideOutStoryboard);
                try
                {
                    slideOutStoryboard = new Storyboard();
                    slideOutStoryboard.Children.Add(maneuverPanel.Animation);
                    slideOutStoryboard.Completed += OnSlideOutCompleted;
                    // Returning here skips the direct Move; the final position then comes from the
                    // animation and OnSlideOutCompleted.
                    slideOutStoryboard.Begin();
                    return;
                }
                catch (Exception)
                {
                    //fall back to moving the panel without animation
                }
            }
            // Reached both for a zero duration and when building or starting the storyboard threw.
            maneuverPanel.Move(DrawerMenuState.FullscreenMap, 0);

        }
        #endregion

        #region Private methods

        /// <summary>
        /// Stops the storyboard.
        /// </summary>
        /// <param name="storyboard">The storyboard.</param>
        /// <returns>New storyboard.</returns>
        private static Storyboard StopStoryboard(Storyboard storyboard)
        {
            if (storyboard != null && storyboard.GetCurrentState() != ClockState.Stopped)
            {
                storyboard.Stop();
            }
            // Always returns null so the caller can stop and clear its field in one assignment.
            return null;
        }

        /// <summary>
        /// Subscribes to events.
        /// </summary>
        private void SubscribeToEvents()
        {
            // Removing the handlers first keeps repeated Start calls from attaching each handler
            // twice.
            UnsubscribeFromEvents();
            guidance.ManeuverAvailable += OnManeuverAvailable;
            guidance.RerouteBegin += OnRerouteStateChanged;
            guidance.RerouteEnd += OnRerouteStateChanged;
            guidance.FollowRoadChanged += OnFollowRoadStateChanged;
            positioning.StatusChanged += OnGPSStatusChanged;
            positioning.PositionChanged += OnPositionChanged;
            maneuverPanel.Tap += OnManeuverPanelTap;
        }

        /// <summary>
        /// Unsubscribes from events.
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            guidance.ManeuverAvailable -= OnManeuverAvailable;
            guidance.RerouteBegin -= OnRerouteStateChanged;
            guidance.RerouteEnd -= OnRerouteStateChanged;
            guidance.FollowRoadChanged -= OnFollowRoadStateChanged;
            positioning.StatusChanged -= OnGPSStatusChanged;
            positioning.PositionChanged -= OnPositionChanged;
            maneuverPanel.Tap -= OnManeuverPanelTap;
        }

        /// <summary>
        /// Called when GPS status changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The EventArgs{PositioningStatus} instance containing the event data.</param>
        private void OnGPSStatusChanged(object sender, EventArgs<PositioningStatus> e)
        {
            UpdateGpsState();
        }

        /// <summary>
        /// Called when maneuver available.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnManeuverAvailable(object sender, System.EventArgs e)
        {
            RefreshManeuverPanelValues();
        }

        /// <summary>
        /// Called when reroute state is changed (begin/end).
        /// </summary>
        private void OnRerouteStateChanged()
        {
            RefreshManeuverPanelValues();
        }

        /// <summary>
        /// Called when position is changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs{GeoCoordinate}"/> instance containing the event data.</param>
        private void OnPositionChanged(object sender, EventArgs<GeoCoordinate> e)
        {
            // Every position update refreshes the whole panel, so the distance counts down as the
            // car moves.
            RefreshManeuverPanelValues();
        }

        /// <summary>
        /// Called when follow road is enabled or disabled (due to signal losses).
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnFollowRoadStateChanged(object sender, System.EventArgs e)
        {
            // Only the icon changes with follow-road; the name and distance stay as they are.
            IManeuver maneuver = GetNextManeuver();
            UpdateManeuverIcon(maneuver);
        }

        /// <summary>
        /// Called when maneuver panel tapped.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.GestureEventArgs"/> instance containing the event data.</param>
        private void OnManeuverPanelTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Tapping the panel repeats the last spoken instruction.
            guidance.RepeatVoiceCommand();
        }

        /// <summary>
        /// Called when slide out animation completed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnSlideOutCompleted(object sender, System.EventArgs e)
        {
            // Sender is expected to be the storyboard this handler was attached to; any other
            // sender would throw here.
            var storyboard = (sender as Storyboard);
            storyboard.Completed -= OnSlideOutCompleted;
            maneuverPanel.AnimationDone();
            storyboard.Stop();
            // The animation is detached so the next SlideOut can add it to a new storyboard; a
            // Timeline can belong to only one parent.
            storyboard.Children.Remove(maneuverPanel.Animation);
        }

        /// <summary>
        /// Gets the next maneuver.
        /// </summary>
        /// <returns>Next maneuver or null if we are rerouting or it doesn't exist.</returns>
        private IManeuver GetNextManeuver()
        {
            IManeuver nextManeuver = guidance.NextManeuver;

            //next is destination, if we are not rerouting
            if (nextManeuver == null && !guidance.Rerouting && guidance.CurrentRoute != null && previousManeuver != null)
            {
                if (previousManeuver.ActionId != ActionId.Arrive) //guidance not stopped
                {
                    //if we don't get the next maneuver, use this exact alternative
                    nextManeuver = guidance.CurrentRoute.Maneuvers[1];
                }
            }
            // Stored even when null, so one empty result turns the fallback off until a maneuver
            // appears again.
            previousManeuver = nextManeuver;
            return nextManeuver;
        }

        /// <summary>
        /// Updates the next maneuver distance.
        /// </summary>
        /// <param name="maneuver">The maneuver.</param>
        private void UpdateNextManeuverDistance(IManeuver maneuver)
        {
            int nextManeuverDistance;
            if (guidance.NextManeuver != null && !guidance.Rerouting)
            {
                // The distance comes from guidance and not from the maneuver passed in; the
                // parameter is not used.
                nextManeuverDistance = guidance.NextManeuverDistance;
            }
            else if (ApplicationModel.Instance.CurrentRoute != null && !guidance.Rerouting ) //we already calculated the distance the first time
            {
                // The fallback shows the full length of the first leg, not the distance remaining.
                nextManeuverDistance = (int)ApplicationModel.Instance.CurrentRoute.Maneuvers[1].DistanceFromPreviousManeuver;
            }
            else
            {
                // -1 is used as the distance value while rerouting, the same marker as
                // REROUTING_ICON_INDEX.
                nextManeuverDistance = REROUTING_ICON_INDEX;
            }
            UpdateNextManeuverDistance(nextManeuverDistance);
        }

        /// <summary>
        /// Updates the next maneuver distance.
        /// </summary>
        /// <param name="nextManeuverDistance">The next maneuver distance.</param>
        private void UpdateNextManeuverDistance(int nextManeuverDistance)
        {
            // Resolution 5 is passed to DistanceHelper, which decides where meters switch to
            // kilometers with one decimal.
            GenericMeasure measure = DistanceHelper.GetReadableDistanceMeasure(nextManeuverDistance, appSettings.Unit, NEXT_MANEUVER_DISTANCE_RESOLUTION);
            maneuverPanel.NextDistanceValue = measure.Value;
            maneuverPanel.NextDistanceUnit = measure.Unit;
        }

        /// <summary>
        /// Updates the next name of the street.
        /// </summary>
        /// <param name="maneuver">The maneuver.</param>
        private void UpdateNextStreetName(IManeuver maneuver)
        {
            string nextStreetName = "";
            if (guidance.Rerouting || maneuver == null)
            {
                // A null maneuver is also treated as rerouting and shows the finding-new-route
                // text.
                nextStreetName = StringResources.wp7_drive_finding_new_route_not;
            }
            else if (maneuver.ActionId == ActionId.Arrive)
            {
                // Assumes a selected destination exists; a null SelectedDestination throws here.
                nextStreetName = ApplicationModel.Instance.SelectedDestination.AddressTitle;
            }
            else if (!String.IsNullOrEmpty(maneuver.NextRouteName) || !String.IsNullOrEmpty(maneuver.NextRoadName))
            {
                nextStreetName = RoadNameHelper.GetCombinedRouteAndRoadName(maneuver.NextRouteName, maneuver.NextRoadName);
            }
            else if (maneuver.Signpost != null && (!String.IsNullOrEmpty(maneuver.Signpost.ExitNumber) || !String.IsNullOrEmpty(maneuver.Signpost.ExitText) || maneuver.Signpost.ExitDirectionCount > 0))
            {
                var signpost = maneuver.Signpost;

                // ExitNumber may be null; a null number is treated as an empty one.
                nextStreetName = signpost.ExitNumber ?? string.Empty;
                if (!String.IsNullOrEmpty(signpost.ExitText))
                {
                    // Example: exit "12" with text "Airport" gives "12 \ Airport".
                    nextStreetName += (nextStreetName.Length > 0) ? " \\ " + signpost.ExitText : signpost.ExitText;
                }

                if (signpost.ExitDirectionCount > 0) 
                {
                    // Example: "12 \ Airport" with directions North and City gives "12 \ Airport
                    // North \ City".
                    nextStreetName += (nextStreetName.Length > 0) ? " " : string.Empty;
                    for (uint directionIndex = 0; directionIndex < signpost.ExitDirectionCount; directionIndex++) 
                    {
                        if (directionIndex != 0)
                            nextStreetName += " \\ ";
                        nextStreetName += signpost.ExitDirectionAt(directionIndex);
                    }
                }
            }
            else
            {
                // With no name and no signpost, the road after the next maneuver is used as the
                // label.
                if (guidance.AfterNextManeuver != null)  //the ManeuverAvailable event is fired twice in a row most of the time, and we srap off the first because the icon will be the same, but the label is 0
                {
                    maneuver = guidance.AfterNextManeuver;
                    nextStreetName = RoadNameHelper.GetCombinedRouteAndRoadName(maneuver.NextRouteName, maneuver.NextRoadName);
                }
                else if (!String.IsNullOrEmpty(maneuver.RouteName) || !String.IsNullOrEmpty(maneuver.RoadName))
                {
                    // Last resort: the road the car is on now; if that is empty too the label
                    // stays blank.
                    nextStreetName = RoadNameHelper.GetCombinedRouteAndRoadName(maneuver.RouteName, maneuver.RoadName);
                }
            }
            maneuverPanel.NextStreetName = nextStreetName;
        }

        /// <summary>
        /// Updates the image source.
        /// </summary>
        /// <param name="iconIndex">Index of the maneuver's icon.</param>
        private void UpdateManeuverIcon(int iconIndex)
        {
            // Icons are loaded by file name; a value of -1 asks for "-1.png", 0 for the undefined
            // arrow and 43 for the destination flag.
            Uri imageSourceUri = new Uri("/Assets/Images/ManeuverArrows/" + iconIndex + ".png", UriKind.Relative);
            maneuverPanel.ImageSourceUri = imageSourceUri;
        }

        /// <summary>
        /// Updates the maneuver icon.
        /// </summary>
        /// <param name="maneuver">The maneuver.</param>
        private void UpdateManeuverIcon(IManeuver maneuver)
        {            
            // Order sets priority: rerouting beats follow-road, which beats the maneuver's own
            // icon; a null maneuver gets the undefined icon.
            int iconIndex = guidance.Rerouting ? REROUTING_ICON_INDEX : guidance.FollowRoad ? UNDEFINED_ICON_INDEX : (maneuver != null ? (int)maneuver.IconId : UNDEFINED_ICON_INDEX);
            UpdateManeuverIcon(iconIndex);
        }

        /// <summary>
        /// Updates the state of the GPS.
        /// </summary>
        private void UpdateGpsState()
        {
            maneuverPanel.HasGPS = positioning.GpsReady;
        }

        #endregion
    }
}

using System;
using System.Device.Location;
using Drive.Entities;
using Drive.FrameworkExtensions;
using Drive.Presenters.Controls.Interfaces;
using Drive.Services;
using Drive.Services.Interfaces;
using Microsoft.Phone.Maps.Controls;
using Nokia.CALTATO;
using Nokia.CALTATO.Events;

namespace Drive.Presenters.Controls
{
    /// <summary>
    /// Map tracker, which implements IMapTrackerPresenter
    /// </summary>
    public class MapTrackerPresenter : IMapTrackerPresenter
    {
        #region Private fields

        /// <summary>
        /// The max time span for the map animation. We snap to the location the first time after that timespan since
        /// there is no callback on completed animation.
        /// </summary>
        private static readonly TimeSpan MAX_ANIMATION_TIME = TimeSpan.FromSeconds(3);
        /// <summary>
        /// The delay in ms we start the position tracking, otherwise the map animation fails.
        /// </summary>
        private const int TRACKING_START_DELAY_MS = 40;
        /// <summary>
        /// Change thresholds for the initial move: below these latitude/longitude, heading
        /// (degrees) and zoom differences the map is not moved and the snap counts as done.
        /// </summary>
        private const double MAP_SENSITIVITY_DELTA = 0.000001;
        private const double MAP_HEADING_SENSITIVITY_DELTA = 1;
        private const double MAP_ZOOM_SENSITIVITY_DELTA = 0.2;

        /// <summary>
        /// Current mode
        /// </summary>
        private MapTrackingMode currentMode;
        /// <summary>
        /// Map Presenter
        /// </summary>
        private IRichMapPresenter mapPresenter;
        /// <summary>
        /// Indicates whether auto zoom is on.
        /// </summary>
        public bool AutoZoomOn { private get; set; }
        /// <summary>
        /// Auto zoom level for current speed range
        /// </summary>
        private double autoZoomLevel = 17.6;
        /// <summary>
        /// Positioning service
        /// </summary>
        private IPositioningService positioning;
        /// <summary>
        /// The positioning icon if any.
        /// </summary>
        private IPositionIconPresenter positioningIcon;
        /// <summary>
        /// The guidance settings
        /// </summary>
        private IGuidanceSettingsService guidanceSettings;
        /// <summary>
        /// The map settings.
        /// </summary>
        private IMapSettingsService mapSettings;
        /// <summary>
        /// Speed observer service
        /// </summary>
        private ISpeedLevelService speedObserver;
        /// <summary>
        /// Startup deferred
        /// </summary>
        private Deferred startTrackingDeferred;
        /// <summary>
        /// Flag indicating if the initial animation is still in progress
        /// </summary>
        private bool initialAnimationSnap;
        /// <summary>
        /// Target zoom level, Double.MinValue for uninitiated.
        /// </summary>
        private double targetZoomLevel = Double.MinValue;
        /// <summary>
        /// Target course, Int32.MinValue for uninitiated.
        /// </summary>
        private int targetCourse = Int32.MinValue;
        /// <summary>
        /// The time of the snap animation start
        /// </summary>
        private DateTime snapAnimationStarted;
        /// <summary>
        /// Flag indicating if map move is in progress
        /// </summary>
        private bool transformCenterInProgress;
        /// <summary>
        /// Deferred for map move call.
        /// </summary>
        private Deferred mapMoveDeferred;

        #endregion
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="MapTrackerPresenter"/> class.
        /// </summary>
        /// <param name="positioningIcon">The positioning icon presenter.</param>
        public MapTrackerPresenter(IPositionIconPresenter positioningIcon = null)
        {
            // The icon is optional; every use checks for null.
            this.positioningIcon = positioningIcon;
        }

        #endregion
        #region IMapTrackerServicePresenter

        /// <summary>
        /// Initializes the specified rich map presenter.
        /// </summary>
        /// <param name="mapPresenter">The rich map presenter.</param>
        public void Initialize(IRichMapPresenter mapPresenter)
        {
            
            currentMode = MapTrackingMode.NotTracking;
            initialAnimationSnap = false;
            this.mapPresenter = mapPresenter;
            positioning = ApplicationContext.Services.Positioning;
            guidanceSettings = ApplicationContext.Services.GuidanceSettings;
            mapSettings = ApplicationContext.Services.MapSettings;
            speedObserver = new SpeedLevelService();

            // These subscriptions last until Terminate; TransformCenterChanged and
            // BeforeTransformCenterChanged are not removed there.
            guidanceSettings.GuidanceSettingsChanged += OnGuidanceSettingsChanged;
            positioning.PositionChanged += OnPositioningPositionChanged;
            mapPresenter.TransformCenterChanged += OnTransformCenterChanged;
            mapPresenter.BeforeTransformCenterChanged += OnBeforeTransformCenterChanged;
            // Only sets heading to 0 for north-up; otherwise the map's heading is left as it is.
            SetupHeading();
        }

        /// <summary>
        /// Called when terminating this instance
        /// </summary>
        public void Terminate()
        {
            positioning.PositionChanged -= OnPositioningPositionChanged;
            guidanceSettings.GuidanceSettingsChanged -= OnGuidanceSettingsChanged;
            mapPresenter.AnimationDone -= OnMapAnimationDone;
            mapPresenter.UserZoomLevelChanged -= OnMapZoomLevelChanged;
            speedObserver.SpeedLevelChanged -= OnSpeedLevelChanged;
            speedObserver.Stop();
        }

        /// <summary>
        /// Sets the tracking mode.
        /// </summary>
        /// <param name="mode">The mode.</param>
        public void SetTrackingMode(MapTrackingMode mode, bool useSnapAnimation = true)
        {
            // The mode is stored first so a pending deferred start or a position event sees the
            // new mode.
            currentMode = mode;
            switch (mode)
            {
                case MapTrackingMode.TrackPosition:
                case MapTrackingMode.TrackGuidance:
                    speedObserver.Start();
                    // Removing then adding keeps the handler attached exactly once across repeated
                    // calls.
                    speedObserver.SpeedLevelChanged -= OnSpeedLevelChanged;
                    speedObserver.SpeedLevelChanged += OnSpeedLevelChanged;
                    // The zoom for the current speed is set before tracking starts, so the first
                    // move uses it.
                    UpdateAutoZoomLevel();
                    // Tracking starts 40 ms later; SetupNotTrackingMode cancels it if the mode
                    // changes in between.
                    startTrackingDeferred = Deferred.Execute(() =>
                    {
                        StartPositionTracking(useSnapAnimation);
                        startTrackingDeferred = null;
                    }, TRACKING_START_DELAY_MS);
                    break;
                default:
                    SetupNotTrackingMode();
                    break;
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Determines whether autozoom mode is enabled.
        /// </summary>
        /// <returns>True if autoZoom mode is enabled, false otherwise.</returns>
        private bool IsAutoZoomEnabled()
        {
            // Auto zoom needs the presenter flag and the user setting both on, and is paused
            // inside tunnels.
            return AutoZoomOn && mapSettings.AutoZoom && !positioning.PositionWithinTunnel;
        }

        /// <summary>
        /// Setups the heading.
        /// </summary>
        private void SetupHeading()
        {
            if (guidanceSettings.NorthUpTracking)
            {
                mapPresenter.Heading = 0;
            }
        }

        /// <summary>
        /// Setups the not tracking mode.
        /// </summary>
        private void SetupNotTrackingMode()
        {
            //Set the FollowPositionProviders to true so that the position icon can provider 
            //position providere insights
            if (positioningIcon != null)
            {
                positioningIcon.FollowPositionProviders = true;
            }
            // The speed observer keeps running; only its zoom updates are ignored while not
            // tracking.
            speedObserver.SpeedLevelChanged -= OnSpeedLevelChanged;
            if (startTrackingDeferred != null)
            {
                //user switched tracking mode quickly
                startTrackingDeferred.Cancel();
                startTrackingDeferred = null;
            }
        }

        /// <summary>
        /// Starts the position tracking.
        /// </summary>
        private async void StartPositionTracking(bool useSnapAnimation = true)
        {
            GeoCoordinate position = positioning.Position;
            if (position != null)
            {
                DoInitialMove(position, useSnapAnimation);
            }
            else
            {
                // The mode may have changed during the await, so it is checked again after the
                // position arrives.
                position = await positioning.GetPositionAsync();
                if (currentMode == MapTrackingMode.NotTracking)
                {
                    return;
                }
                //When the position is unknown, don't animate the map, move location instantly
                if (currentMode != MapTrackingMode.NotTracking && !positioning.GpsReady)
                {
                    // Without a GPS fix the map jumps to the approximate position with no
                    // animation and no snap state.
                    MoveMap(position, Animation.None);
                }
                else
                {
                   DoInitialMove(position, useSnapAnimation);
                }
            }
        }

        /// <summary>
        /// Does the initial move/snap to the position.
        /// </summary>
        /// <param name="targetPosition">The target position.</param>
        /// <param name="useSnapAnimation">if set to <c>true</c> [use snap animation].</param>
        private void DoInitialMove(GeoCoordinate targetPosition, bool useSnapAnimation)
        {
            var animation = Animation.None;
            if (useSnapAnimation)
            {
                //We must not change orientation while animating!
                //IF that animation is not complete then the map will not rotate and the animation will fail!

                //OnMapAnimationDone not being called, that is why we check the position update time to see if we should really finish the animation.
                initialAnimationSnap = true;
                // The start time lets OnPositioningPositionChanged end the snap after
                // MAX_ANIMATION_TIME when AnimationDone never comes.
                snapAnimationStarted = DateTime.Now;
                mapPresenter.AnimationDone -= OnMapAnimationDone;
                mapPresenter.AnimationDone += OnMapAnimationDone;
                //When it is tracking the position, we actually want to have a zoom animation with smart positioning in order to keep the zoom level
                //When it is tracking a guidance route the snap is better because we are not zooming or positioning the map before the rendering
                mapPresenter.UserZoomLevelChanged += OnMapZoomLevelChanged;
                animation = Animation.Smart;
            }

            // Example: with auto zoom at 16.5 and the map at 16.8, the 0.3 gap is over 0.2 and the
            // map moves.
            if (Math.Abs(targetPosition.Latitude - mapPresenter.Center.Latitude) > MAP_SENSITIVITY_DELTA ||
                Math.Abs(targetPosition.Longitude - mapPresenter.Center.Longitude) > MAP_SENSITIVITY_DELTA ||
                Math.Abs(targetPosition.Course - mapPresenter.Heading) > MAP_HEADING_SENSITIVITY_DELTA || 
                (IsAutoZoomEnabled() && Math.Abs(autoZoomLevel - mapPresenter.ZoomLevel) > MAP_ZOOM_SENSITIVITY_DELTA))
            {
                MoveMap(targetPosition, animation);
            }
            else
            {
                //we aren't moving the map so we are done
                OnMapAnimationDone(this, new System.EventArgs());
            }
        }
        /// <summary>
        /// Called when speed level changed
        /// </summary>
        private void OnSpeedLevelChanged(object sender, System.EventArgs e)
        {
            UpdateAutoZoomLevel();
        }

        /// <summary>
        /// Updates the auto zoom level based on speed level.
        /// </summary>
        private void UpdateAutoZoomLevel()
        {
            // Higher speed levels zoom further out, from 17.3 down to 15; any other level,
            // including 0, gives 18.1.
            switch (speedObserver.CurrentLevel)
            {
                case 1:
                    autoZoomLevel = 17.3;
                    break;
                case 2:
                    autoZoomLevel = 16.5;
                    break;
                case 3:
                    autoZoomLevel = 16;
                    break;
                case 4:
                    autoZoomLevel = 15.5;
                    break;
                case 5:
                    autoZoomLevel = 15;
                    break;
                default:
                    autoZoomLevel = 18.1;
                    break;
            }
        }

        /// <summary>
        /// Called when map zoom level changed.
        /// </summary>
        private void OnMapZoomLevelChanged(object sender, System.EventArgs e)
        {
            if (initialAnimationSnap && currentMode == MapTrackingMode.TrackPosition)
            {
                //IF we have zoom, then we are ok, because animation is about to finish
                OnMapAnimationDone(sender, e);
            }
        }

        /// <summary>
        /// Called when initial map animation is done.
        /// </summary>
        private void OnMapAnimationDone(object sender, System.EventArgs e)
        {
            // Can run more than once per snap; removing a handler that is not attached does
            // nothing.
            mapPresenter.AnimationDone -= OnMapAnimationDone;
            mapPresenter.UserZoomLevelChanged -= OnMapZoomLevelChanged;
            initialAnimationSnap = false;
        }

        /// <summary>
        /// Called when position is changed
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Drive.FrameworkExtensions.EventArgs{GeoCoordinate}"/> instance containing the event data.</param>
        private void OnPositioningPositionChanged(object sender, EventArgs<GeoCoordinate> e)
        {
            // Time-based end of the snap, checked before the move so this same update can already
            // move the map.
            if (initialAnimationSnap && (DateTime.Now - snapAnimationStarted) > MAX_ANIMATION_TIME)
            {
                OnMapAnimationDone(this, new System.EventArgs());
            }
            // Position updates move the map only after the snap, when the user is not dragging,
            // when tracking, and with a GPS fix.
            if (!initialAnimationSnap && !transformCenterInProgress && currentMode != MapTrackingMode.NotTracking && positioning.GpsReady)
            {
                MoveMap(e.Value, Animation.None);
            }
        }

        /// <summary>
        /// Called when guidance settings are changed
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Empty.</param>
        private void OnGuidanceSettingsChanged(object sender, System.EventArgs e)
        {
            SetupHeading();
        }

        /// <summary>
        /// Cancels the current move.
        /// </summary>
        public void CancelCurrentMove()
        {
            if (mapMoveDeferred != null)
            {
                // The field is not cleared, so cancelling again later calls Cancel on an old
                // deferred.
                mapMoveDeferred.Cancel();
            }
        }

        /// <summary>
        /// Moves the map.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="animation">The animation.</param>
        private void MoveMap(GeoCoordinate position, Animation animation)
        {
            bool followUp = false;
            double zoomLevel = IsAutoZoomEnabled() ? autoZoomLevel : mapPresenter.ZoomLevel;
            // Course is cut to whole degrees; north-up always replaces it with 0.
            int course = (int)position.Course;
            if (guidanceSettings.NorthUpTracking)
            {
                course = 0;
            }

            if (animation == Animation.None)
            {
                if (positioningIcon != null)
                {
                    positioningIcon.FollowPositionProviders = false;
                }
                int newHeading = (int)mapPresenter.Heading;
                double newZoomLevel = mapPresenter.ZoomLevel;

                // Un-animated moves keep the last target heading and zoom so the map does not jump
                // back to its current, possibly mid-animation, values.
                if (targetCourse != Int32.MinValue && IsAutoZoomEnabled() && targetCourse != mapPresenter.Heading)
                {
                    newHeading = targetCourse;
                }
                if (targetZoomLevel != Double.MinValue && IsAutoZoomEnabled() && targetZoomLevel != mapPresenter.ZoomLevel)
                {
                    newZoomLevel = targetZoomLevel;
                }

                //animate to the desired heading value and back after
                mapPresenter.MoveTo(position, newZoomLevel, newHeading, Animation.None);
                // The real zoom and course are then applied by the deferred Smart move below.
                followUp = true;
            }
            else
            {
                //Update the target values only when we snap or track position (previous line if)
                targetZoomLevel = zoomLevel;
                targetCourse = course;
                mapPresenter.MoveTo(position, zoomLevel, course, animation);
            }

            //Update the position icon in any mode, so that we really see the accurate position when beeing near the initial position
            //while not tracking the icon stopped updating, we have to update it manually in order to see the correct position
            if (positioningIcon != null)
            {
                positioningIcon.UpdateIcon(position);
            }

            //we need additional map tracker, as the target is being assigned an oscillating value.
            //when it is assigned one always switch back to the correct heading and zoom after the animation has been finished
            if (followUp)
            {
                // Each un-animated move replaces the stored deferred without cancelling the older
                // one; only the latest can be cancelled.
                mapMoveDeferred = Deferred.Execute(() =>
                {
                    targetZoomLevel = zoomLevel;
                    targetCourse = course;
                    mapPresenter.MoveTo(position, zoomLevel, course, Animation.Smart);
                }, 10);
            }
        }

        /// <summary>
        /// Called when map transform center changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MapTransformCenterChangedEventArgs"/> instance containing the event data.</param>
        void OnTransformCenterChanged(object sender, MapTransformCenterChangedEventArgs e)
        {
            transformCenterInProgress = false;
            // The tracking mode is set again after a user pan ends, which restarts tracking with a
            // new snap.
            SetTrackingMode(currentMode);
        }

        /// <summary>
        /// Called before the map transform center is changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void OnBeforeTransformCenterChanged(object sender, System.EventArgs e)
        {
            transformCenterInProgress = true;
            // A user drag pauses tracking and cancels any pending move or animation so the map
            // does not pull back during the gesture.
            SetupNotTrackingMode();
            CancelCurrentMove();
            mapPresenter.CancelAnimation();
        }
        #endregion
    }
}

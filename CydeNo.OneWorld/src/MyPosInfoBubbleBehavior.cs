/*
 * Keeps the text of the user's own-position info bubble in step with a location source. Location
 * and status changes arrive through weak listeners and go to UpdateLocationInformation, which
 * shows a loading state, starts a reverse geocode, or, for a fix worse than 50 m, swaps in an
 * accuracy notice for DisplayAccuracyTime seconds. savedDataForTimer is the state shared along the
 * timer path. It first holds the bubble's previous title and description, and any address that
 * reverse geocoding delivers while the timer runs replaces them. RestoreTimerInformation puts back
 * whichever is stored when the timer ticks or a good fix arrives.
 */
using System;
using System.Device.Location;
using System.Globalization;
using System.Windows.Threading;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Adds business logic to reverse geo code data item.
    /// Handles bubble content update binding the event handlers on location
    /// Listens to location changes and reverse geode coordinates if required
    /// Shows accuracy info for 5 seconds in case of poor accuracy
    /// </summary>
    internal class MyPosInfoBubbleBehavior : RevGeoInfoBubbleBehavior
    {
        /// <summary>
        /// The timer interval in seconds; the tick handler stops the timer, so the notice lasts one
        /// interval.
        /// </summary>
        private const int DisplayAccuracyTime = 5;
        private readonly WeakEventListener<MyPosInfoBubbleBehavior, object, GeoCoordinate> locChangedWeakEventListener;
        private readonly WeakEventListener<MyPosInfoBubbleBehavior, object, LocationStatus> locStatusWeakEventListener;
        private readonly DispatcherTimer accuracyTimer;
        private readonly DistanceValueConverter distanceValueConverter;
        /// <summary>
        /// Holds either the title and description strings saved when the notice starts, or the
        /// Address and PositionInfoBubbleData parked by SetFormattedAddress while the timer runs.
        /// It is null when nothing is pending.
        /// </summary>
        private object[] savedDataForTimer;
		/// <summary>
		/// The fix that last started the accuracy notice. Its distance to a new fix and its own
		/// accuracy decide whether the notice may show again.
		/// </summary>
		private GeoCoordinate lastInaccurateNotificationPosition;

        public MyPosInfoBubbleBehavior(Map map, ILocationSource locationSource)
            : base(map, locationSource)
        {
            // The listeners are created here but attached only in BindEvents and detached in
            // UnbindEvents.
            this.locChangedWeakEventListener = new WeakEventListener<MyPosInfoBubbleBehavior, object, GeoCoordinate>(this)
            {
                OnEventAction = (i, s, e) => i.OnLocationChanged(e)
            };

            this.locStatusWeakEventListener = new WeakEventListener<MyPosInfoBubbleBehavior, object, LocationStatus>(this)
            {
                OnEventAction = (i, s, e) => i.OnLocationStatusChanged(e)
            };

            this.accuracyTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(DisplayAccuracyTime) };
            this.distanceValueConverter = new DistanceValueConverter(map.Settings);
        }

        protected override void OnAttached()
        {
            // In order to perform nearby search, the position should be provided before initial event
            if (this.AssociatedObject != null)
            {
                this.UpdateLocationInformation(this.AssociatedObject.Location);
            }

            base.OnAttached();
        }

        /// <summary>
        /// LocationSource may be null; in that case only the timer tick is hooked.
        /// </summary>
        protected override void BindEvents()
        {
            if (this.LocationSource != null)
            {
                this.LocationSource.LocationChanged += this.locChangedWeakEventListener.OnEvent;
                this.LocationSource.StatusChanged += this.locStatusWeakEventListener.OnEvent;
            }

            this.accuracyTimer.Tick += this.OnAccuracyTimerTicked;
            base.BindEvents();
        }

        protected override void UnbindEvents()
        {
            if (this.LocationSource != null)
            {
                this.LocationSource.LocationChanged -= this.locChangedWeakEventListener.OnEvent;
                this.LocationSource.StatusChanged -= this.locStatusWeakEventListener.OnEvent;
            }

            this.accuracyTimer.Tick -= this.OnAccuracyTimerTicked;
            // Stopping resets IsEnabled, which SetFormattedAddress and UpdateLocationInformation
            // read, so a later rebind starts without a running notice.
            this.accuracyTimer.Stop();
            base.UnbindEvents();
        }

        /// <summary>
        /// Null or empty states are ignored. For example, "Normal" while the status is NotAvailable
        /// shows "Loading" with the searching title and no description.
        /// </summary>
        protected override void SetContentState(string state)
        {
            if (string.IsNullOrEmpty(state))
            {
                return;
            }

            // force to fetch an updated address after clicking in case of the accuracy issue.
            if (this.LocationSource.Status != LocationStatus.Ready ||
                state == "UnknownLocation")
            {
                base.SetContentState("Loading");
                var data = AssociatedObject?.Data as MyPositionInfoBubbleData;
                if (data != null)
                {
                    data.Title = I18n.SdkResources.MAPSSDK_PLACE_SEARCHING_YOUR_LOCATION;
                    data.Description = null;
                }
            }
            else
            {
                base.SetContentState(state);
            }
        }

        /// <summary>
        /// While the notice runs, only the latest address is kept, to be shown when the timer ends.
        /// Otherwise a status other than Ready turns the result into the loading state through
        /// SetContentState.
        /// </summary>
        protected override void SetFormattedAddress(Address address, PositionInfoBubbleData revGeoData)
        {
            if (this.accuracyTimer.IsEnabled)
            {
                this.savedDataForTimer = new object[] { address, revGeoData };
            }
            else
            {
                if (this.LocationSource.Status == LocationStatus.Ready)
                {
                    base.SetFormattedAddress(address, revGeoData);
                }
                else
                {
                    this.SetContentState("UnknownLocation");
                }
            }
        }

        private void OnLocationChanged(GeoCoordinate coord)
        {
            // The marker follows every fix before the bubble text is worked out.
            if (this.AssociatedObject != null)
            {
                this.AssociatedObject.Location = coord;
            }

            this.UpdateLocationInformation(coord);
        }

        private void OnLocationStatusChanged(LocationStatus e)
        {
            if (this.Map == null || this.LocationSource == null || this.Map.Layers == null)
            {
                return;
            }

            // Remove the event handler for OnMapZoomLevelChanged
            this.Map.ZoomLevelChanged -= OnMapZoomLevelChanged;
            this.UpdateLocationInformation(this.LocationSource.Location);

            // Because the zoom handler is detached first and reattached only on Ready, this
            // behavior keeps at most one zoom handler, and none while the status is not Ready.
            // NotAvailable closes any open bubble with animation.
            if (e == LocationStatus.Ready)
            {
                this.Map.ZoomLevelChanged += OnMapZoomLevelChanged;
            }
            else if (e == LocationStatus.NotAvailable)
            {
                this.Map.Layers.CloseOpenInfoBubble(true);
            }
        }

        private void UpdateLocationInformation(GeoCoordinate coordinate)
        {
            // Nothing happens without a marker, a coordinate, or bubble data of the expected type.
            if (this.AssociatedObject == null || coordinate == null)
            {
                return;
            }

            MyPositionInfoBubbleData data = this.AssociatedObject.Data as MyPositionInfoBubbleData;
            if (data == null)
            {
                return;
            }

            if (this.LocationSource.Status == LocationStatus.Ready)
            {
                // A NaN accuracy counts as good enough, so it never starts the notice.
                if (!Double.IsNaN(coordinate.HorizontalAccuracy) && coordinate.HorizontalAccuracy > 50)
                {
                    if (!accuracyTimer.IsEnabled)
                    {
                        // do not show this bubble if the user has just seen it and we have not achieved a position move more than horizontal accuracy
                        if (lastInaccurateNotificationPosition == null ||
                            lastInaccurateNotificationPosition.IsUnknown ||
                            lastInaccurateNotificationPosition.GetDistanceTo(coordinate) > lastInaccurateNotificationPosition.HorizontalAccuracy)
                        {
                            // The current title and description are saved before the notice
                            // overwrites them.
                            savedDataForTimer = new object[]{ data.Title, data.Description };
                            lastInaccurateNotificationPosition = coordinate;
                            accuracyTimer.Start();
                        }
                    }

                    // While the notice runs, each poor fix refreshes the description with its own
                    // accuracy.
                    if (accuracyTimer.IsEnabled)
                    {
                        data.Title = I18n.SdkResources.MAPSSDK_YOURPOSITION;
                        data.Description = string.Format(CultureInfo.InvariantCulture, I18n.SdkResources.MAPSSDK_ACCURACY_WITHIN, distanceValueConverter.Convert(coordinate.HorizontalAccuracy, null, true, CultureInfo.InvariantCulture));
                    }
                }
                else
                {
                    // A good fix ends the notice early and restores the saved content.
                    if (this.accuracyTimer.IsEnabled)
                    {
                        accuracyTimer.Stop();
                        RestoreTimerInformation();
                    }
                }

                // Check if it's a valid position to "reverse-geocode"
                if (this.IsPositionOutsideThreshold(coordinate) || (this.AssociatedObject.ContentState != "Normal"))
                {
                    this.RevgeocodeLocation(coordinate);
                }
            }
            else
            {
                // SetContentState turns "UnknownLocation" into the loading state.
                this.SetContentState("UnknownLocation");
            }
        }

        private void OnAccuracyTimerTicked(object sender, EventArgs e)
        {
            accuracyTimer.SafeStop();
            RestoreTimerInformation();
        }

        /// <summary>
        /// A string in the first slot marks saved bubble text. Anything else goes to
        /// SetFormattedAddress, which finds the timer already stopped by both callers and so
        /// applies the address instead of parking it again. The slot is then cleared, so it is used
        /// once.
        /// </summary>
        private void RestoreTimerInformation()
        {
            if (savedDataForTimer != null && savedDataForTimer.Length == 2)
            {
                var title = savedDataForTimer[0];
                var description = savedDataForTimer[1];

                var data = AssociatedObject?.Data as PositionInfoBubbleData;
                if (title is string && data != null)
                {
                    data.Title = title as string;
                    data.Description = description as string;
                }
                else
                {
                    SetFormattedAddress(savedDataForTimer[0] as Address, savedDataForTimer[1] as PositionInfoBubbleData);
                }
                savedDataForTimer = null;

            }
        }
    }
}

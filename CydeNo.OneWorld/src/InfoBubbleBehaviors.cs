/*
 * Behaviors that keep an info bubble's title, description and distance filled in by reverse
 * geocoding its location. The base behavior binds to map zoom changes, bubble location changes and
 * the geocoder's result event. It starts a lookup on attach and starts a new one only when the
 * bubble has moved past a pixel threshold on screen. Each result is matched against the one
 * pending request handle, and whether a handle is pending sets the Loading or Normal content
 * state. The pan-and-scan subclass defers the base attach until the bubble layer reports its
 * static bubble opened, moves the bubble with the map center, and shows Loading during a touch
 * drag until the map reports ResolveCompleted.
 */
using System;
using System.Device.Location;
using System.Windows;
using System.Windows.Input;
using CydeNo.OneWorld.I18n;
using Microsoft.Phone.Controls;
using System.Windows.Interactivity;
using Nokia.Traffic;
using CydeNo.OneWorld.MapsControlSource.Telemetry;
using CydeNo.OneWorld.MapsControlSource.Utils;

namespace CydeNo.OneWorld
{
    internal class RevGeoInfoBubbleBehavior : Behavior<InfoBubble>
    {
        /// <summary>
        /// Compared against the on-screen distance between the bubble and the last geocoded
        /// location in IsPositionOutsideThreshold; for example a move of 30 starts a new lookup and
        /// one of 20 does not.
        /// </summary>
        private const int LocationDifferenceThreshold = 25; // pixels

        protected readonly ILocationSource LocationSource;

        private readonly RevGeoCoderService revgeoService;

        /// <summary>
        /// Result events from the geocoder are routed through this listener, whose OnEventAction
        /// forwards them to OnRevgeoLookupResultReady with this behavior passed as i.
        /// </summary>
        private readonly WeakEventListener<RevGeoInfoBubbleBehavior, object, RevGeoEntityEventArgs>
            revGeoWeakEventListener; 

        /// <summary>
        /// Guid.Empty means no lookup is pending; any other value identifies the single request
        /// whose result will be accepted.
        /// </summary>
        private Guid revgeoRequestHandle = Guid.Empty;

        /// <summary>
        /// Reference point for the movement threshold; set on every lookup request, even one later
        /// cancelled.
        /// </summary>
        private GeoCoordinate lastRevgeocodedLocation;
        
        public RevGeoInfoBubbleBehavior(Map map, ILocationSource locationSource)
        {
            Map = map;
            LocationSource = locationSource;
            revgeoService = new RevGeoCoderService(Map.Settings.ReverseGeoCoderMode);
            revGeoWeakEventListener = new WeakEventListener<RevGeoInfoBubbleBehavior, object, RevGeoEntityEventArgs>(this)
            {
                OnEventAction = (i, s, e) => i.OnRevgeoLookupResultReady(s, e)
            };
        }

        protected Map Map { get; private set; }

        protected override void OnAttached()
        {
            base.OnAttached();
            BindEvents();
            if (AssociatedObject != null)
            {
                // Events are bound first so the result handler is already subscribed when the
                // lookup starts.
                RevgeocodeLocation(AssociatedObject.Location);
            }
        }

        protected override void OnDetaching()
        {
            // Unbinding happens before Map is cleared because UnbindEvents needs Map to
            // unsubscribe, and before base.OnDetaching so AssociatedObject is still set for it and
            // for the Removed state.
            UnbindEvents();
            SetContentState("Removed");
            Map = null;
            base.OnDetaching();
        }

        protected virtual void SetContentState(string state)
        {
            // Skips unchanged states, so repeated calls with the same state neither reassign
            // ContentState nor recompute tilt.
            if (AssociatedObject != null 
                && !string.IsNullOrEmpty(state)
				&& AssociatedObject.ContentState != state)
            {
                AssociatedObject.ContentState = state;

                if (AssociatedObject.Data is RevGeoInfoBubbleData && AssociatedObject.Data.IsTiltable)
                {
                    // Tilt is enabled only outside Loading and only when the title is empty or is
                    // not the unknown-place text; for example state Normal with the unknown-place
                    // title turns tilt off.
                    var isTiltEnabled = state.Equals("Loading") == false &&
                                        (string.IsNullOrEmpty(AssociatedObject.Data.Title) ||
                                         AssociatedObject.Data.Title.Equals(SdkResources.MAPSSDK_PLACE_UNKNOWN_PLACE) ==
                                         false);
                    TiltEffect.SetIsTiltEnabled(AssociatedObject, isTiltEnabled);
                }
            }
        }

        protected virtual void BindEvents()
        {
            if (Map != null)
            {
                Map.ZoomLevelChanged += OnMapZoomLevelChanged;
            }

            if (AssociatedObject != null)
            {
                AssociatedObject.LocationChanged += OnAssociatedObjectLocationChanged;
            }

            if (revgeoService != null)
            {
                revgeoService.LookupResultReady += revGeoWeakEventListener.OnEvent;
            }
        }

        protected virtual void UnbindEvents()
        {
            if (Map != null)
            {
                Map.ZoomLevelChanged -= OnMapZoomLevelChanged;
            }

            if (AssociatedObject != null)
            {
                AssociatedObject.LocationChanged -= OnAssociatedObjectLocationChanged;
            }

            if (revgeoService != null)
            {
                revgeoService.LookupResultReady -= revGeoWeakEventListener.OnEvent;
            }
        }

        protected void RevgeocodeLocation(GeoCoordinate coordinate)
        {
            // Passing false cancels the old request without a state update, because the state is
            // set once below after the new handle is stored, which yields Loading.
            CancelCurrentRevgeocode(false);
            lastRevgeocodedLocation = coordinate;
            revgeoRequestHandle = revgeoService.GetReverseLookup(coordinate);
            SetContentState(GetContentState());
        }

        /// <summary>
        /// Does nothing when no request is pending; otherwise clears the handle and, when asked and
        /// a bubble is attached, recomputes the state, which then reads Normal unless a subclass
        /// says otherwise.
        /// </summary>
        protected void CancelCurrentRevgeocode(bool cancelState = true)
        {
            if (revgeoRequestHandle != Guid.Empty)
            {
                revgeoService.CancelReverseLookup(revgeoRequestHandle);
                revgeoRequestHandle = Guid.Empty;

                if (AssociatedObject != null)
                {
                    if (cancelState)
                    {
                        SetContentState(GetContentState());
                    }
                }
            }
        }

        protected virtual void SetFormattedAddress(Address address, PositionInfoBubbleData revGeoData)
        {
            if (address == null)
            {
                return;
            }

            // The formatting depends on the zoom level, which is why zoom changes rerun this
            // method; the first returned line becomes the title and the second the description.
            var output = Address.FormatAddressForReverseGeocodeLocations(Map.ZoomLevel, address);

            if (output.Length > 0)
            {
                revGeoData.Title = output[0];
                revGeoData.Description = output[1];
            }
            else if (!string.IsNullOrEmpty(address.AddressFormatted))
            {
                revGeoData.Title = address.AddressFormatted;
            }

            // Falls back to the unknown-place text whenever neither branch produced a title.
            if (string.IsNullOrEmpty(revGeoData.Title))
            {
                revGeoData.Title = SdkResources.MAPSSDK_PLACE_UNKNOWN_PLACE;
            }
        }

        protected virtual string GetContentState()
        {
            return revgeoRequestHandle != Guid.Empty
                       ? "Loading"
                       : "Normal";
        }

        protected void OnMapZoomLevelChanged(object sender, MapZoomLevelChangedEventArgs args)
        {
            if (AssociatedObject == null || AssociatedObject.Data == null)
            {
                return;
            }

            var revGeoData = AssociatedObject.Data as RevGeoInfoBubbleData;

            if (revGeoData != null)
            {
                SetFormattedAddress(revGeoData.Address, revGeoData);
            }
        }

        protected void OnRevgeoLookupResultReady(object sender, RevGeoEntityEventArgs args)
        {
            // Results for cancelled or superseded requests carry a different id and are dropped.
            if (revgeoRequestHandle != args.RequestId)
            {
                return;
            }

            // Cleared before the state update at the end so GetContentState no longer reports
            // Loading for this request.
            revgeoRequestHandle = Guid.Empty;

            if (AssociatedObject == null)
            {
                return;
            }

            var entity = args.RevGeoEntity;

            // When the bubble's data is not RevGeoInfoBubbleData, a new instance is built from the
            // location source and map settings.
            var revgeoData = AssociatedObject.Data as RevGeoInfoBubbleData ??
                             new RevGeoInfoBubbleData(LocationSource, Map.Settings);

            revgeoData.Location = args.StartLocation;
            // Distance is -1 when distance display is off or no entity was returned.
            revgeoData.Distance = revgeoData.ShowDistance && entity != null
                                      ? GetDistanceToPosition(entity.Location)
                                      : -1;

            revgeoData.Address = entity != null
                                     ? entity.Address
                                     : null;

            // Title preference: formatted address when the lookup succeeded with an address,
            // otherwise the entity name, otherwise the unknown-place text.
            if (args.Error == null && revgeoData.Address != null)
            {
                SetFormattedAddress(revgeoData.Address, revgeoData);
            }
            else if (entity != null && string.IsNullOrEmpty(entity.Name) == false)
            {
                revgeoData.Title = entity.Name;
            }
            else
            {
                revgeoData.Title = SdkResources.MAPSSDK_PLACE_UNKNOWN_PLACE;
            }

            SetContentState(GetContentState());
        }

        protected bool IsPositionOutsideThreshold(GeoCoordinate location)
        {
            // No map, or a null or unknown location, counts as inside the threshold, so no lookup
            // is started.
            if (Map == null || location == null || location == GeoCoordinate.Unknown)
            {
                return false;
            }

            // Origin placeholder when there is no usable last location; the final check returns
            // true in that case regardless of distance.
            var lastRevgeocodedPoint = new Point(0, 0);
            if (lastRevgeocodedLocation != null && !lastRevgeocodedLocation.IsUnknown)
            {
                lastRevgeocodedPoint = Map.ConvertGeoCoordinateToViewportPoint(lastRevgeocodedLocation);
            }

            var distance =
                MapMathHelper.GetDistanceBetweenPoints(Map.ConvertGeoCoordinateToViewportPoint(location),
                                                       lastRevgeocodedPoint);

            return lastRevgeocodedLocation == null || lastRevgeocodedLocation == GeoCoordinate.Unknown ||
                   distance > LocationDifferenceThreshold;
        }

        private void OnAssociatedObjectLocationChanged(object sender, EventArgs e)
        {
            var revGeoData = AssociatedObject == null
                                 ? null
                                 : AssociatedObject.Data as RevGeoInfoBubbleData;

            if (AssociatedObject == null || AssociatedObject.Location == GeoCoordinate.Unknown || revGeoData == null)
            {
                return;
            }

            // Distance stays -1 unless the location source is ready and both positions are known;
            // GetDistanceTo gives meters, truncated to an int, so 152.7 m becomes 152.
            var lastDistance = -1;

            if (LocationSource.Status == LocationStatus.Ready && !LocationSource.Location.IsUnknown && !AssociatedObject.Location.IsUnknown)
            {
                lastDistance = (int) LocationSource.Location.GetDistanceTo(AssociatedObject.Location);
            }

            revGeoData.Distance = revGeoData.ShowDistance ? lastDistance : -1;

            // Distance is refreshed on every move, but a new lookup only starts after the
            // threshold is exceeded.
            if (IsPositionOutsideThreshold(AssociatedObject.Location))
            {
                RevgeocodeLocation(AssociatedObject.Location);
            }
        }

        /// <summary>
        /// Measures from the user's location to the geocoded entity if its coordinate is known,
        /// otherwise to the bubble's own location; returns -1 when the source is not ready or has
        /// no location.
        /// </summary>
        private int GetDistanceToPosition(GeoCoordinate coord)
        {
            var distance = -1;

            if (!LocationSource.Location.IsUnknown && LocationSource.Status == LocationStatus.Ready)
            {
                if (coord != null && !coord.IsUnknown)
                {
                    distance = (int) coord.GetDistanceTo(LocationSource.Location);
                }
                else if (AssociatedObject != null && AssociatedObject.Location != GeoCoordinate.Unknown &&
                         AssociatedObject.Location != null)
                {
                    distance = (int) AssociatedObject.Location.GetDistanceTo(LocationSource.Location);
                }
            }

            return distance;
        }
    }

    internal class PanAndScanInfoBubbleBehavior : RevGeoInfoBubbleBehavior
    {
        private readonly WeakEventListener<PanAndScanInfoBubbleBehavior, object, TouchFrameEventArgs> touchWeakListener;

        /// <summary>
        /// True from the first touch move until the map reports ResolveCompleted; while set, the
        /// state reads Loading.
        /// </summary>
        private bool isMoving;

        public PanAndScanInfoBubbleBehavior(Map map, ILocationSource locationSource)
            : base(map, locationSource)
        {
            touchWeakListener = new WeakEventListener<PanAndScanInfoBubbleBehavior, object, TouchFrameEventArgs>(this)
            {
                OnEventAction = (i, s, e) => i.OnTouchFrameReported(e)
            };
        }

        protected override void OnAttached()
        {
            // Shows Loading at once, since the base attach steps and the first lookup may be
            // deferred.
            SetContentState("Loading");

            // When the bubble is not yet at the map center, attaching waits for the bubble layer's
            // event; otherwise the handler is called directly, and with no map it receives null
            // and returns without running the base attach.
            if (Map != null && AssociatedObject != null && AssociatedObject.Location != Map.Center)
            {
                Map.Layers.BubbleLayer.StaticPanAndScanBubbleOpened += OnBubbleLayerStaticPanAndScanBubbleOpened;
            }
            else
            {
                OnBubbleLayerStaticPanAndScanBubbleOpened(Map == null ? null : Map.Layers.BubbleLayer, null);
            }
        }

        protected override void BindEvents()
        {
            if (Map != null)
            {
                Map.CenterChanged += OnMapCenterChanged;
            }

            // Subscribed on the static Touch class, so touch frames from the whole application
            // reach the listener.
            Touch.FrameReported += touchWeakListener.OnEvent;

            base.BindEvents();
        }

        protected override void UnbindEvents()
        {
            if (Map != null)
            {
                // ResolveCompleted is removed here too, since detaching mid-drag would otherwise
                // leave the subscription made in OnTouchFrameReported.
                Map.ResolveCompleted -= OnMapResolveCompleted;
                Map.CenterChanged -= OnMapCenterChanged;
                Map.Layers.BubbleLayer.StaticPanAndScanBubbleOpened -= OnBubbleLayerStaticPanAndScanBubbleOpened;
            }

            Touch.FrameReported -= touchWeakListener.OnEvent;
            base.UnbindEvents();
        }

        protected override string GetContentState()
        {
            return isMoving ? "Loading" : base.GetContentState();
        }

        private void OnBubbleLayerStaticPanAndScanBubbleOpened(object sender, InfoBubbleStatusEventArgs e)
        {
            var bubbleLayer = sender as BubbleLayer;
            if (bubbleLayer == null)
            {
                return;
            }

            // Unsubscribes first so the deferred attach runs once; base.OnAttached then binds
            // events through the overridden BindEvents and starts the first lookup.
            bubbleLayer.StaticPanAndScanBubbleOpened -= OnBubbleLayerStaticPanAndScanBubbleOpened;

            base.OnAttached();
        }

        private void OnMapCenterChanged(object sender, MapCenterChangedEventArgs args)
        {
            if (AssociatedObject == null)
            {
                return;
            }

            // Keeps the bubble at the map center as the map pans.
            AssociatedObject.Location = args.Center;
        }

        private void OnTouchFrameReported(TouchFrameEventArgs e)
        {
            var p = e.GetPrimaryTouchPoint(null);
            // The isMoving check makes only the first move of a drag subscribe to
            // ResolveCompleted, so the handler is not added more than once.
            if (Map != null && p.Action == TouchAction.Move && isMoving == false)
            {
                isMoving = true;
                Map.ResolveCompleted += OnMapResolveCompleted;
                SetContentState(GetContentState());
            }
        }

        private void OnMapResolveCompleted(object sender, MapResolveCompletedEventArgs e)
        {
            // One-shot handler: unsubscribes, ends the moving state and recomputes the content
            // state, which is Normal unless a lookup is still pending.
            Map.ResolveCompleted -= OnMapResolveCompleted;
            isMoving = false;
            SetContentState(GetContentState());
        }
    }
}

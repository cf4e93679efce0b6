/*
 * Adds traffic display to a map. While attached, it turns the map extension's traffic layer on,
 * hides it while the app is deactivated, and asks a TrafficEngine for traffic around the map
 * center as the user pans. The first request follows the map's first resolve and later ones follow
 * center changes. Each request is filtered by zoom level and by distance from the last submitted
 * request, so small pans do not trigger new downloads.
 */
namespace CydeNo.OneWorld
{
    using System.Windows.Threading;
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Shell;
    using Nokia.CALTATO;
    using global::OneWorld.Lib.PalApi.Common;
    using System.Windows.Interactivity;

    internal class TrafficThemeBehavior : Behavior<Map>
    {
        #region Constants

        /// <summary>
        /// Radius in kilometres passed with each request.
        /// </summary>
        private const int TrafficRequestRadius = 10;

        #endregion

        #region Fields

        /// <summary>
        /// Application lifetime events are routed through these listeners, which call back into
        /// this instance via OnEventAction.
        /// </summary>
        private readonly WeakEventListener<TrafficThemeBehavior, object, ActivatedEventArgs> activatedWeakEvent;
        private readonly WeakEventListener<TrafficThemeBehavior, object, DeactivatedEventArgs> deactivatedWeakEvent;
        private readonly TrafficEngine trafficEngine;

        #endregion

        #region Constructors and Destructor

        public TrafficThemeBehavior(MapExtension map)
        {
            // The engine constructor blocks until its poll thread has created the traffic client.
            trafficEngine = new TrafficEngine(map);

            activatedWeakEvent = new WeakEventListener<TrafficThemeBehavior, object, ActivatedEventArgs>(this)
            { OnEventAction = (i, s, e) => i.OnPhoneApplicationServiceActivated(s, e) };
            deactivatedWeakEvent = new WeakEventListener<TrafficThemeBehavior, object, DeactivatedEventArgs>(this)
            { OnEventAction = (i, s, e) => i.OnPhoneApplicationServiceDectivated(s, e) };
        }

        #endregion

        #region Methods

        protected override void OnAttached()
        {
            base.OnAttached();

            // Clearing drops earlier results and the last request, so the first update after
            // attaching is not suppressed as too close.
            trafficEngine.Clear();
            if (AssociatedObject != null)
            {
                AssociatedObject.MapExtension.TrafficVisible = true;
                AssociatedObject.CenterChanged += OnCenterChanged;
                AssociatedObject.ResolveCompleted += OnMapResolveCompleted;
            }

            PhoneApplicationService.Current.Activated += activatedWeakEvent.OnEvent;
            PhoneApplicationService.Current.Deactivated += deactivatedWeakEvent.OnEvent;
        }

        protected override void OnDetaching()
        {
            if (AssociatedObject != null)
            {
                AssociatedObject.MapExtension.TrafficVisible = false;
                AssociatedObject.CenterChanged -= OnCenterChanged;
                AssociatedObject.ResolveCompleted -= OnMapResolveCompleted;
            }

            PhoneApplicationService.Current.Activated -= activatedWeakEvent.OnEvent;
            PhoneApplicationService.Current.Deactivated -= deactivatedWeakEvent.OnEvent;

            base.OnDetaching();
        }

        protected void OnPhoneApplicationServiceActivated(object sender, ActivatedEventArgs e)
        {
            if (AssociatedObject != null)
            {
                AssociatedObject.MapExtension.TrafficVisible = true;
            }
        }

        /// <summary>
        /// Hides the traffic layer while the app is in the background; activation shows it again.
        /// </summary>
        protected void OnPhoneApplicationServiceDectivated(object sender, DeactivatedEventArgs e)
        {
            if (AssociatedObject != null)
            {
                AssociatedObject.MapExtension.TrafficVisible = false;
            }
        }

        private void OnMapResolveCompleted(object sender, MapResolveCompletedEventArgs e)
        {
            if (AssociatedObject != null)
            {
                // Unsubscribing makes this a one-shot trigger for the first request once the map
                // has resolved.
                AssociatedObject.ResolveCompleted -= OnMapResolveCompleted;
            }

            UpdateTraffic();
        }

        private void OnCenterChanged(object sender, MapCenterChangedEventArgs args)
        {
            UpdateTraffic();
        }

        private void UpdateTraffic()
        {
            if (AssociatedObject != null)
            {
                // No traffic is requested when zoomed out beyond city level.
                if (AssociatedObject.ZoomLevel >= Map.ZoomCityLevel)
                {
                    // Requests only when none was made yet, or when the extension's center has
                    // moved more than RadiusKm * 800 from the last request's center. With the 10
                    // km radius that is 8000 in DistanceTo's units. The new request is centred on
                    // the map's own Center.
                    if ((trafficEngine.LastRequest == null) ||
                        (AssociatedObject.MapExtension.Center.DistanceTo(trafficEngine.LastRequest.Center)
                         > trafficEngine.LastRequest.RadiusKm * 800))
                    {
                        trafficEngine.RequestTraffic(
                            new GeoCoordinates(AssociatedObject.Center.Latitude, AssociatedObject.Center.Longitude), TrafficRequestRadius);
                    }
                }
            }
        }

        #endregion
    }
}

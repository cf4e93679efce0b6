using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows.Threading;
using Drive.Entities;
using Drive.Model;
using Drive.Services.Interfaces;
using Drive.Utils;
using Nokia.CALTATO;
using Logger = Drive.Utils.Logger;
using TaskEx = System.Threading.Tasks.Task;

namespace Drive.Services
{
    /// <summary>
    /// Implementation of routing service. Uses Nokia.NMAA.Router for routing implementation.
    /// </summary>
    public partial class RoutingService : IRoutingService
    {
        /// <summary>
        /// Watchdog for one route calculation; when it fires, the timer is stopped and all running
        /// geocoders and the router are cancelled.
        /// </summary>
        private const int ROUTING_TIMEOUT = 45; //seconds

        private readonly IServiceFactory serviceFactory;
        private readonly IRouteSettingsService routeSettings;
        private readonly ILicenseService licenseService;
        private readonly Nokia.CALTATO.IRouter router;
        private readonly IList<IReverseGeoCoder> runningGeoCodders;
        private DispatcherTimer timer;

        /// <summary>
        /// Initializes a new instance of the <see cref="RoutingService"/> class.
        /// </summary>
        public RoutingService()
            : this(new Router(), ApplicationContext.Services)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RoutingService"/> class.
        /// </summary>
        /// <param name="router">The router.</param>
        /// <param name="serviceFactory">Service factory.</param>
        public RoutingService(IRouter router, IServiceFactory serviceFactory)
        {
            this.serviceFactory = serviceFactory;
            routeSettings = serviceFactory.RouteSettings;
            licenseService = serviceFactory.LicenseService;
            this.router = router;
            runningGeoCodders = new List<IReverseGeoCoder>();

            // The timer only stops itself on tick or in CompleteRouteCalculation, so a disabled
            // timer there means the timeout has already fired.
            timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(ROUTING_TIMEOUT) };
            timer.Tick += delegate
            {
                timer.Stop();
                CancelCalculation();
            };
        }

        /// <summary>
        /// Calculates the route.
        /// </summary>
        /// <param name="startPoint">The start point.</param>
        /// <param name="endPoint">The end point.</param>
        /// <param name="startPointAddress">The start point address.</param>
        /// <param name="endPointAddress">The end point address.</param>
        /// <returns>
        /// Task containing routing arguments.
        /// </returns>
        public async Task<RoutingArgs> CalculateRoute(GeoCoordinate startPoint, GeoCoordinate endPoint, Address startPointAddress = null, Address endPointAddress = null)
        {
            return await CalculateRoute(startPoint, null, endPoint, startPointAddress, endPointAddress);
        }

        /// <summary>
        /// Calculates route between two points through a stopover point.
        /// </summary>
        /// <param name="startPoint">The start point.</param>
        /// <param name="stopover">The stopover point.</param>
        /// <param name="endPoint">The end point.</param>
        /// <param name="startPointAddress">The start point address.</param>
        /// <param name="endPointAddress">The end point address.</param>
        /// <returns>
        /// Task containing routing arguments.
        /// </returns>
        public async Task<RoutingArgs> CalculateRoute(GeoCoordinate startPoint, GeoCoordinate stopover, GeoCoordinate endPoint,
            Address startPointAddress = null, Address endPointAddress = null)
        {
            //unset the current route while we're calculating a new one
            ApplicationModel.Instance.CurrentRoute = null;
            //step 1 - resolve addresses
            var startTask = null as Task<ReverseGeoCodeResult>;
            var endTask = null as Task<ReverseGeoCodeResult>;
            var tasks = new List<Task>();
            // An address without a country code cannot be checked against licences, so it is
            // dropped and the point is reverse geocoded instead.
            if (startPointAddress == null || String.IsNullOrWhiteSpace(startPointAddress.CountryCode))
            {
                startPointAddress = null;
                startTask = ReverseGeoCode(startPoint);
                tasks.Add(startTask);
            }
            if (endPointAddress == null || String.IsNullOrWhiteSpace(endPointAddress.CountryCode))
            {
                endPointAddress = null;
                endTask = ReverseGeoCode(endPoint);
                tasks.Add(endTask);
            }

            //step 2 - create route plan
            IRoutePlan routePlan = CreateRoutePlan(startPoint, stopover, endPoint);

            //step 3 - calculate route
            var calculateTask = DoCalculate(routePlan);
            tasks.Add(calculateTask);

            // The geocoders are only cleared after every task finishes, so a timeout during the
            // wait can still cancel them.
            await TaskEx.WhenAll(tasks);
            runningGeoCodders.Clear();

            // A null address here, for example when geocoding finds no destination, makes
            // CompleteRouteCalculation return an InternalProblem error.
            return CompleteRouteCalculation(calculateTask.Result,
                    startPointAddress ?? GetAddress(startTask),
                    endPointAddress ?? GetAddress(endTask)
                );
        }

        /// <summary>
        /// Cancels running route calculation.
        /// </summary>
        public void CancelCalculation()
        {
            // The geocoders are cancelled before the router, which covers every lookup started by
            // the current calculation.
            foreach (var geoCodder in runningGeoCodders)
            {
                geoCodder.CancelAll();
            }
            router.Cancel();
        }

        /// <summary>
        /// Creates the route options.
        /// </summary>
        /// <param name="startPoint">The start point.</param>
        /// <returns>Route options.</returns>
        private RouteOptions CreateRouteOptions(GeoCoordinate startPoint)
        {
            //route options
            var options = new RouteOptions
            {
                RouteMode = TRouteMode.EFastest,
                RouteType = routeSettings.RouteType,
                StartDirection = (int)startPoint.Course,
            };

            // Without this feature, only mode, type and start direction are set, and the router
            // keeps its own defaults for road types.
            if (FeatureSwitcher.IsEnabled(FeatureSwitcher.Feature.FullRouteSettings))
            {
                options.AllowHighways = routeSettings.AllowMotorways;
                options.AllowFerries = routeSettings.AllowFerries;
                options.AllowRailFerries = routeSettings.AllowRailFerries;
                options.AllowTollRoads = routeSettings.AllowTollRoads;
                options.AllowTunnels = routeSettings.AllowTunnels;
                options.AllowDirtRoads = routeSettings.AllowUnpavedRoads;
            }
            return options;
        }

        /// <summary>
        /// Creates the route plan.
        /// </summary>
        /// <param name="startPoint">The start point.</param>
        /// <param name="stopover">The stopover.</param>
        /// <param name="endPoint">The end point.</param>
        /// <returns></returns>
        private IRoutePlan CreateRoutePlan(GeoCoordinate startPoint, GeoCoordinate stopover, GeoCoordinate endPoint)
        {
            // Stopovers are added in travel order: start, then the optional stopover, then the
            // end.
            var routePlan = new RoutePlan();
            routePlan.AddStopover(startPoint.ToNMAACoordinates());
            if (stopover != null) routePlan.AddStopover(stopover.ToNMAACoordinates());
            routePlan.AddStopover(endPoint.ToNMAACoordinates());
            var options = CreateRouteOptions(startPoint);
            routePlan.SetAllRouteOptions(options);
            return routePlan;
        }

        /// <summary>
        /// Completes the route calculation.
        /// </summary>
        /// <param name="e">The e.</param>
        /// <param name="startPointAddress">The star point address.</param>
        /// <param name="endPointAddress">The end point address.</param>
        /// <returns>Calculated route.</returns>
        private RoutingArgs CompleteRouteCalculation(IRoutingProgressArgs e, Address startPointAddress, Address endPointAddress)
        {
            // A route without both addresses cannot be licence-checked, so it is reported as an
            // internal problem and the current route stays unset.
            if (e == null || startPointAddress == null || endPointAddress == null)
            {
                return new RoutingArgs(RouterError.InternalProblem);
            }

            // IsTimeout must be read before timer.Stop() below, because stopping the timer also
            // makes a completed run look like a timeout.
            var result = new RoutingArgs(e)
            {
                IsTimeout = !timer.IsEnabled,
                IsRouteLicensed = licenseService.IsCountryCodeLicensed(startPointAddress.CountryCode) && licenseService.IsCountryCodeLicensed(endPointAddress.CountryCode)
            };

            //must be after calls to address.CountryCode
            timer.Stop();

            //check navigation license
            bool startPointNavigable = LicenseHelper.IsCountryNavigable(licenseService, startPointAddress);
            bool endPointNavigable = LicenseHelper.IsCountryNavigable(licenseService, endPointAddress);
            result.IsRouteNavigatable = startPointNavigable && endPointNavigable;
            // Partial navigability is only computed when full navigability fails; each end must be
            // either fully or partly navigable.
            if (!result.IsRouteNavigatable)
            {
                result.IsRoutePartiallyNavigatable = (startPointNavigable ||
                                                        LicenseHelper.IsCountryPartiallyNavigable(licenseService, startPointAddress.CountryCode)) && (endPointNavigable || LicenseHelper.IsCountryPartiallyNavigable(licenseService, endPointAddress.CountryCode));
            }

            // The route is published only after a successful completion; every other path leaves
            // CurrentRoute null from the start of CalculateRoute.
            ApplicationModel.Instance.CurrentRoute = e.Route;
            return result;
        }

        /// <summary>
        /// Gets the address.
        /// </summary>
        /// <param name="task">The task with reverse geo code result.</param>
        /// <returns>Address of corresponding location or null.</returns>
        private static Address GetAddress(Task<ReverseGeoCodeResult> task)
        {
            // Reading Result is safe only because this runs after WhenAll; the task must not be
            // null, which holds whenever the matching address was null.
            Address address = null;
            var destination = task.Result.Destination;
            if (destination != null) address = destination.Address;
            return address;
        }

        /// <summary>
        /// Reverses the geo code.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns>Reverse geo code result.</returns>
        private async Task<ReverseGeoCodeResult> ReverseGeoCode(GeoCoordinate point)
        {
            //online geocoding might spend several seconds not responding at all when GPS signal is turned off
            //.. so 10 seconds should be enough for taking into account all eventual data connection timeouts
            var geocoder = this.serviceFactory.CreateReverseGeoCoder();
            runningGeoCodders.Add(geocoder);
            // Timeout is 10000 ms; the geocoder is registered first so CancelCalculation can reach
            // it while it waits.
            return await geocoder.ReverseGeoCode(point, ReverseGeocodingMode.OfflineOnline, 10000);
        }
    }
}

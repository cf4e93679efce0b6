/*
 * Wraps a `Traffic` engine, sends it traffic requests for circular areas (`VicinityRequest`, or
 * `RouteRequest` built from a route), and turns its state changes into the `RequestStateChanged`
 * event. Each `RequestTraffic` call first drops expired queue entries and removes any area already
 * covered by a queued request. It can then cancel pending requests of the same type, check
 * availability and the network, and submit. When the engine reports DONE, ERROR or DONE_EMPTY,
 * every submitted but uncompleted request is completed and the next pending one is submitted.
 * `CalculateDelays` is separate: it sums per-road-element delays along a route, using a one-minute
 * cache.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Linq;
using Drive.Services.Interfaces;
using Drive.Utils;
using Nokia.CALTATO;
using Nokia.CALTATO.WindowsPhone;
using RouteRequestCompleteCallback = Drive.Services.Interfaces.RouteRequestCompleteCallback;

#endregion

namespace Drive.Services
{
	public class TrafficService : ITrafficService
	{
		#region Private Fields

		private readonly IAnalyticsService analytics;
		private readonly IAppSettingsService appSettings;
		private readonly INetworkInfoService networkService;
		private readonly ITrafficSettingsService trafficSettings;

		private readonly ITraffic traffic;

		/// <summary>
		/// Holds the previous engine state while `OnNmaaRequestStateEvent` runs, because it is
		/// assigned only after the event is fired and the handlers have run.
		/// </summary>
		private TrafficRequestState currentState;

		/// <summary>
		/// Holds both submitted and pending requests; the filtering methods build a new list and
		/// reassign it rather than changing this one.
		/// </summary>
		private IList<VicinityRequest> requests = new List<VicinityRequest>();

		/// <summary>
		/// Keyed by road element Id; entries older than one minute are dropped at the start of each
		/// `CalculateDelays` call.
		/// </summary>
		private IDictionary<string, RoadCacheEntity> routeDealysCache =
			new Dictionary<string, RoadCacheEntity>();

		private bool temporaryOnline;

		#endregion

		#region Events

		public event EventHandler<TrafficRequestState> RequestStateChanged;

		#endregion

		#region Constructor

		public TrafficService()
			: this(
				ApplicationContext.Services.TrafficSettings,
				ApplicationContext.Services.AppSettings,
				ApplicationContext.Services.NetworkInfo,
				ApplicationContext.Services.Analytics) {}

		public TrafficService(
			ITrafficSettingsService trafficSettings,
			IAppSettingsService appSettings,
			INetworkInfoService networkService,
			IAnalyticsService analytics)
		{
			traffic = new Traffic();

			this.trafficSettings = trafficSettings;
			this.appSettings = appSettings;
			this.networkService = networkService;
			this.analytics = analytics;

			// The engine is initialised before its state is read and before the handler is
			// attached, so the first event is compared against a known state.
			traffic.Init();
			currentState = GetStateFromNmaa(traffic.State);

			WriteLog("current state from nmaa " + currentState);

			traffic.RequestStateEvent += OnNmaaRequestStateEvent;
		}

		#endregion

		/// <summary>
		/// The setter also writes `appSettings.Online`, which `IsNetworkAvailable` reads, so
		/// setting this to false also blocks new submissions until Online is set again.
		/// </summary>
		public bool IsTemporaryOnline
		{
			get { return temporaryOnline; }
			set { appSettings.Online = temporaryOnline = value; }
		}

		#region ITrafficService

		public TrafficRequestState State
		{
			get { return currentState; }
		}

		public ITraffic trafficEngine
		{
			get { return traffic; }
		}

		public IEnumerable<ITrafficEvent> RelevantTrafficEvents(IRoadElement roadElement, DrivingDirection direction)
		{
			return traffic.RelevantTrafficEvents(roadElement, direction);
		}

		// double is delay time
		public IDictionary<string, double> CalculateDelays(IRoute route, IRoadElement roadElement, double distance)
		{
			// Walks the route from `roadElement` (or from its start when null) and collects one
			// delay per element. It then turns these into remaining-delay totals keyed by element
			// Id. If `roadElement` is not on the route, the result is empty.
			long now = DateTime.UtcNow.Ticks;
			long expirationDelta = TimeSpan.FromMinutes(1).Ticks;

			// Pruning runs on every call, so a cached delay is reused for less than one minute
			// after it was computed.
			IEnumerable<KeyValuePair<string, RoadCacheEntity>> maintainedCache = routeDealysCache.Where(
				x => now - x.Value.Timestamp < expirationDelta);
			routeDealysCache = maintainedCache.ToDictionary(x => x.Key, y => y.Value);

			// 1. Recalculate delay entry for each road element, starting at the position
			IList<KeyValuePair<string, double>> segmentDelays = new List<KeyValuePair<string, double>>();
			double d;
			try
			{
				d = 0;
				// iterate over all relevant road elements within route
				for (int i = 0; i < route.RouteElements.Count && d <= distance; i++)
				{
					IRoadElement routeRoadElement = route.RouteElements[i].RoadElement;

					// Elements before the requested one are skipped; clearing `roadElement`
					// afterwards makes every later element count.
					if (roadElement != null && routeRoadElement.Id != roadElement.Id)
					{
						continue;
					}

					roadElement = null;

					double delayEntry = 0;
					RoadCacheEntity cachedEntry = default(RoadCacheEntity);
					if (!routeDealysCache.TryGetValue(routeRoadElement.Id, out cachedEntry))
					{
						delayEntry = TrafficHelper.CalculateDelay(this, route, routeRoadElement);
						routeDealysCache[routeRoadElement.Id] = new RoadCacheEntity(delayEntry);
					}
					else
					{
						delayEntry = cachedEntry.Delay;
					}

					segmentDelays.Add(new KeyValuePair<string, double>(routeRoadElement.Id, delayEntry));

					// The distance check runs before each element, so the element that crosses
					// `distance` is still included: with distance 1000 and lengths 600, 600, 600
					// the first two are used.
					d += TrafficHelper.CalculateLength(routeRoadElement);
				}
			}
			catch (Exception)
			{
				// Any failure discards all partial entries and returns an empty result, though
				// delays already written to the cache stay there.
				segmentDelays = new List<KeyValuePair<string, double>>();
			}

			var result = new Dictionary<string, double>();

			// 2. The delay for each road element is the sum of its own delay and the delays
			// of all following road elements
			double cumulativeDelay = 0;
			// Summing from the end gives each element its own delay plus all later ones: delays
			// A=10, B=20, C=5 give C=5, B=25, A=35.
			foreach (KeyValuePair<string, double> item in segmentDelays.Reverse())
			{
				cumulativeDelay += item.Value;
				result[item.Key] = cumulativeDelay;
			}

			return result;
		}

		public void RequestTraffic(
			IRoute route,
			GeoCoordinate positionOnRoute,
			bool discardPreviouseRequests,
			RouteRequestCompleteCallback callback)
		{
			var request = new RouteRequest(
				route, positionOnRoute, trafficSettings.PollingRadius, callback, networkService, analytics);

			RequestTraffic(request, discardPreviouseRequests);
		}

		/// <summary>
		/// Availability and network are checked here before the queue is touched, so an unavailable
		/// area completes with an error and is never queued.
		/// </summary>
		public void RequestTraffic(GeoCoordinate center, uint pollingRadius, bool discardPreviouseRequests)
		{
			var vicininties = new List<IVicinity>
			{
				new Vicinity(GeoHelper.ToNMAACoordinates(center), pollingRadius)
			};

			var request = new VicinityRequest(vicininties);

			if (!IsTrafficAvailable(request))
			{
				request.Complete(this, TrafficRequestState.ERROR_NOT_AVAILABLE);
				FireRequestStateChanged(TrafficRequestState.ERROR_NOT_AVAILABLE);

				return;
			}

			if (!IsNetworkAvailable)
			{
				request.Complete(this, TrafficRequestState.ERROR);
				FireRequestStateChanged(TrafficRequestState.ERROR);
				return;
			}

			RequestTraffic(request, discardPreviouseRequests);
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Picks the most recently added pending request; when none is left, the temporary online
		/// mode ends.
		/// </summary>
		private void PollNextRequest()
		{
			VicinityRequest notRequestedItem = requests.Where(x => !x.IsRequested).LastOrDefault();

			if (notRequestedItem != null)
			{
				InternalTrafficRequest(notRequestedItem);
			}
			else if (IsTemporaryOnline)
			{
				IsTemporaryOnline = false;
			}
		}

		/// <summary>
		/// Areas covered by completed requests are removed first; if nothing remains, the request
		/// completes as DONE at once. Areas covered by in-flight requests are removed next. If
		/// nothing remains then, the request is marked requested without being sent, so it
		/// completes together with those in-flight requests when the engine finishes.
		/// </summary>
		private void RequestTraffic(RouteRequest request, bool discardPreviouseRequests)
		{
			RemoveExpiredRequests();

			RemoveCompleted(request);

			if (request.Vicinities.Any())
			{
				RemoveRequested(request);

				if (request.Vicinities.Any())
				{
					if (discardPreviouseRequests)
					{
						DiscardPreviouseRequests(request);
					}

					if (!IsTrafficAvailable(request))
					{
						request.Complete(this, TrafficRequestState.ERROR_NOT_AVAILABLE);
						FireRequestStateChanged(TrafficRequestState.ERROR_NOT_AVAILABLE);

						return;
					}

					if (!IsNetworkAvailable)
					{
						request.Complete(this, TrafficRequestState.ERROR);
						FireRequestStateChanged(TrafficRequestState.ERROR);

						return;
					}

					InternalTrafficRequest(request);

					requests.Add(request);
				}
				else
				{
					request.IsRequested = true;
					requests.Add(request);
				}
			}
			else
			{
				request.Complete(this, TrafficRequestState.DONE);
			}
		}

		/// <summary>
		/// Unlike the route path, this subtracts the areas of every queued request, whatever its
		/// state.
		/// </summary>
		private void RequestTraffic(VicinityRequest request, bool discardPreviouseRequests)
		{
			RemoveExpiredRequests();

			RemoveEnqued(request);

			if (request.Vicinities.Any())
			{
				if (discardPreviouseRequests)
				{
					DiscardPreviouseRequests(request);
				}

				if (!IsTrafficAvailable(request))
				{
					FireRequestStateChanged(TrafficRequestState.ERROR_NOT_AVAILABLE);
					return;
				}

				if (!IsNetworkAvailable)
				{
					FireRequestStateChanged(TrafficRequestState.ERROR);
					return;
				}

				InternalTrafficRequest(request);

				requests.Add(request);
			}
			else
			{
				request.Complete(this, TrafficRequestState.DONE);
			}
		}

		/// <summary>
		/// True if the engine reports availability at the centre of at least one vicinity.
		/// </summary>
		private bool IsTrafficAvailable(VicinityRequest request)
		{
			return request.Vicinities.Any(x => traffic.GetAvailability(x.GeoCoordinates));
		}

		/// <summary>
		/// Fires only on a real change, compared against the stored previous state.
		/// </summary>
		private void FireRequestStateChanged(TrafficRequestState newState)
		{
			if (RequestStateChanged != null && State != newState)
			{
				RequestStateChanged(this, newState);
			}
		}

		/// <summary>
		/// ERROR and DONE_EMPTY requests stay in the list as completed, so their areas keep
		/// blocking repeat route requests until `RemoveExpiredRequests` drops them.
		/// </summary>
		private void HandleNmaaRequestState(RequestState state)
		{
			switch (state)
			{
				case RequestState.DONE:
				case RequestState.ERROR:
				case RequestState.DONE_EMPTY:
					{
						IEnumerable<VicinityRequest> itemsForState
							= requests.Where(x => x.IsRequested && !x.IsCompleted);

						foreach (VicinityRequest nmaaRequest in itemsForState)
						{
							nmaaRequest.Complete(this, GetStateFromNmaa(state));
						}

						if (state == RequestState.DONE)
						{
							requests = requests.Except(itemsForState).ToList();
						}

						PollNextRequest();

						if (IsTemporaryOnline)
						{
							IsTemporaryOnline = false;
						}

						break;
					}
			}
		}

		/// <summary>
		/// The order matters: the event is fired while `currentState` still holds the old value,
		/// then requests are completed, then the new state is stored.
		/// </summary>
		private void OnNmaaRequestStateEvent(Traffic sender)
		{
			WriteLog("OnNmaaRequestStateEvent new state is " + sender.State);

			TrafficRequestState newState = GetStateFromNmaa(sender.State);

			FireRequestStateChanged(newState);

			HandleNmaaRequestState(sender.State);

			currentState = newState;
		}

		/// <summary>
		/// `IsRequested` comes from the engine's return value; a request with no vicinities keeps
		/// its previous flag.
		/// </summary>
		private bool InternalTrafficRequest(VicinityRequest request)
		{
			request.Request(traffic);
			bool result = request.IsRequested;

			WriteLog("Internal traffic request traffic requested: {0}", result);

			return result;
		}

		private static void WriteLog(string format, params object[] args)
		{
		}

		/// <summary>
		/// Only pending requests of the exact same runtime type are completed with ERROR (firing
		/// route callbacks) and removed; submitted ones and other types stay.
		/// </summary>
		private void DiscardPreviouseRequests(VicinityRequest request)
		{
			IEnumerable<VicinityRequest> notRequested = requests.Where(
				x => !x.IsRequested && request.GetType() == x.GetType());

			foreach (VicinityRequest nonHandled in notRequested)
			{
				nonHandled.Complete(this, TrafficRequestState.ERROR);
			}

			requests = requests.Where(x => x.IsRequested || request.GetType() != x.GetType()).ToList();
		}

		private void RemoveExpiredRequests()
		{
			// Ten seconds in ticks are subtracted from `PollingInterval`, so the setting is used
			// as a tick count; requests older than that interval minus ten seconds are dropped.
			long expirationDelta = trafficSettings.PollingInterval - TimeSpan.FromSeconds(10).Ticks;
			long current = DateTime.UtcNow.Ticks;
			requests = requests.Where(x => x.Timestamp >= current - expirationDelta).ToList();
		}

		/// <summary>
		/// Removes from `request` every vicinity that intersects a vicinity of any matching queued
		/// request, and stops early once nothing is left.
		/// </summary>
		private void RemoveByPredicate(VicinityRequest request, Func<VicinityRequest, bool> predicate)
		{
			foreach (var queuedRequest in requests.Where(predicate))
			{
				request.Vicinities = VicinityRequest.GetDifference(
					request.Vicinities, queuedRequest.Vicinities).ToList();

				if (!request.Vicinities.Any())
				{
					break;
				}
			}
		}

		private void RemoveEnqued(VicinityRequest request)
		{
			RemoveByPredicate(request, x => true);
		}

		private void RemoveCompleted(VicinityRequest request)
		{
			RemoveByPredicate(request, x => x.IsCompleted);
		}

		private void RemoveRequested(VicinityRequest request)
		{
			RemoveByPredicate(request, x => x.IsRequested);
		}

		/// <summary>
		/// Requires both the app-level Online setting and the cached connection check.
		/// </summary>
		private bool IsNetworkAvailable
		{
			get
			{
				return appSettings.Online && networkService.IsConnectionAvailableCached();
			}
		}

		#endregion

		/// <summary>
		/// Maps by numeric value, so the two enums must keep matching underlying values.
		/// </summary>
		private static TrafficRequestState GetStateFromNmaa(RequestState state)
		{
			return unchecked((TrafficRequestState)state);
		}
	}

	/// <summary>
	/// `Timestamp` is taken at construction and drives the one-minute expiry in `CalculateDelays`.
	/// </summary>
	internal class RoadCacheEntity
	{
		public RoadCacheEntity(double delay)
		{
			Delay = delay;
			Timestamp = DateTime.UtcNow.Ticks;
		}

		public long Timestamp { get; private set; }
		public double Delay { get; private set; }
	}

	internal class VicinityRequest
	{
		#region Constants

		/// <summary>
		/// Two vicinities count as intersecting when their centres are closer than the first radius
		/// times this factor; a radius of 2 gives a limit of 1500.
		/// </summary>
		private const double IntersectionCoefficient = 750.0;

		#endregion

		/// <summary>
		/// Set by `Request` and read by `RouteRequest` to measure how long the request took.
		/// </summary>
		protected DateTime? startTime;

		public VicinityRequest(IList<IVicinity> vicinities)
		{
			Vicinities = vicinities;
			Timestamp = DateTime.UtcNow.Ticks;
		}

		public IList<IVicinity> Vicinities { get; set; }
		public long Timestamp { get; private set; }

		/// <summary>
		/// Only set by `Complete` and never reset, so a completed request stays completed while it
		/// remains queued.
		/// </summary>
		public bool IsCompleted { get; private set; }
		public bool IsRequested { get; set; }

		public virtual void Complete(ITrafficService trafficService, TrafficRequestState state)
		{
			IsCompleted = true;
		}

		/// <summary>
		/// `startTime` is set even when there are no vicinities, but the engine is called only when
		/// there is at least one.
		/// </summary>
		public void Request(ITraffic traffic)
		{
			startTime = DateTime.Now;
			if (Vicinities.Any())
			{
				IsRequested = traffic.RequestTraffic(Vicinities);
			}
		}

		/// <summary>
		/// Not symmetric: only the first vicinity's radius is used.
		/// </summary>
		public static bool IsIntersected(IVicinity first, IVicinity second)
		{
			return second.GeoCoordinates.DistanceTo(first.GeoCoordinates)
				< first.Radius * IntersectionCoefficient;
		}

		/// <summary>
		/// Returns a lazy sequence of the vicinities in `first` that intersect none in `second`;
		/// `RemoveByPredicate` materialises it straight away.
		/// </summary>
		public static IEnumerable<IVicinity> GetDifference(
			IEnumerable<IVicinity> first, IEnumerable<IVicinity> second)
		{
			return first.Where(x => !second.Any(y => IsIntersected(x, y)));
		}
	}

	internal class RouteRequest : VicinityRequest
	{
		#region Constructors and Destructors

		public RouteRequest(
			IRoute route,
			GeoCoordinate positionOnRoute,
			uint radius,
			RouteRequestCompleteCallback callback,
			INetworkInfoService networkService,
			IAnalyticsService analytics)
			: base(TrafficHelper.RouteToVicinity(route, positionOnRoute, radius * 1000, 50000))
		{
			// A weak reference, so a pending request does not keep the route alive; the callback
			// can then receive a null route.
			weakRouteReference = new WeakReference<IRoute>(route);
			this.callback = callback;
			this.networkService = networkService;
			this.analytics = analytics;
		}

		#endregion

		#region Public Methods and Operators

		/// <summary>
		/// The base call marks the request completed before the callback runs, so a callback that
		/// triggers a new request sees this one as completed.
		/// </summary>
		public override void Complete(ITrafficService trafficService, TrafficRequestState state)
		{
			base.Complete(trafficService, state);

			IRoute route;
			weakRouteReference.TryGetTarget(out route);

			if (callback != null)
			{
				callback(state, route);
			}

			LogNac(route);
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Logs once per `Request` call, because `startTime` is cleared afterwards; nothing is
		/// logged if the request was never sent or the route has been collected. The route length
		/// is divided by 1000 before logging.
		/// </summary>
		private void LogNac(IRoute route)
		{
			if (startTime != null && route != null)
			{
				DateTime now = DateTime.Now;
				TimeSpan span = now.Subtract(startTime.Value);
				this.analytics.LogEvent(
					"Traffic_ETA_updated",
					0,
					new Dictionary<string, string>
					{
						{ "TimeNeededForCalculation", span.TotalSeconds.ToString() },
						{ "RouteLength", (route.Length / 1000.0).ToString() },
						{ "NetworkUsedForCalculation", networkService.CurrentConnectionType().ToString() }
					});

				startTime = null;
			}
		}
		#endregion

		#region Fields

		private readonly WeakReference<IRoute> weakRouteReference;
		private readonly RouteRequestCompleteCallback callback;
		private readonly INetworkInfoService networkService;
		private readonly IAnalyticsService analytics;

		#endregion
	}
}

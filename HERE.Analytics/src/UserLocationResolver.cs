/*
 * Turns the device's current coordinate into a reverse-geocoded Location, caching the last result
 * so small movements do not trigger new geocoding. Running gates all work and owns a cancellation
 * source; switching it off cancels waiting callers. RetrieveUserLocationAsync races the lookup
 * against that cancellation, while DoRetrieveUserLocationAsync runs under an async lock so one
 * lookup at a time reads and updates the cache. Running must be set to true before any lookup
 * returns a value.
 */
using HERE.Analytics.Model;
using System;
using System.Threading;
using System.Threading.Tasks;
using HERE.Common;

namespace HERE.Analytics
{
    public class UserLocationResolver<TGeoCoord> : IUserLocationResolver, IDisposable where TGeoCoord : class
    {
        /// <summary>
        /// Moves shorter than this (10 km) count as the same location and may reuse the cached
        /// result.
        /// </summary>
        private const double MinLocationRecalculationDistanceMeters = 10000;

        readonly IReverseGeocodingService<TGeoCoord> _reverseGeocodingService;
        readonly IUserLocationService<TGeoCoord> _userLocationService;

        readonly AsyncLock _locationCacheLock = new AsyncLock();
        private Location _cachedLocation;
        private TGeoCoord _cachedLocationCoordinate;
        private CancellationTokenSource _cancelQuerySource;
        private bool _running;
        private object _runLock = new object();
        /// <summary>
        /// Time of the last geocode for a coordinate beyond the reuse distance; throttles retries
        /// when the cached result is empty.
        /// </summary>
        private DateTimeOffset _previousNewCoordinateGeocodeRequestTime;

        public UserLocationResolver(IUserLocationService<TGeoCoord> userLocationService, IReverseGeocodingService<TGeoCoord> reverseGeocodingService)
        {
            _userLocationService = userLocationService;
            _reverseGeocodingService = reverseGeocodingService;
        }

        public void Dispose()
        {
            if (_cancelQuerySource != null)
            {
                _cancelQuerySource.Cancel();
                _cancelQuerySource.Dispose();
                _cancelQuerySource = null;
            }
        }

        public bool Running
        {
            get
            {
                lock (_runLock)
                {
                    return _running;
                }
            }
            set
            {
                lock (_runLock)
                {
                    // Repeated writes of the same value are ignored, so the source is replaced or
                    // cancelled only on a real change.
                    if (_running == value) return;

                    _running = value;
                    if (_running)
                    {
                        if (_cancelQuerySource != null)
                        {
                            _cancelQuerySource.Dispose();
                        }
                        // A fresh source is needed on each start because a cancelled source cannot
                        // be reset.
                        _cancelQuerySource = new CancellationTokenSource();
                    }
                    else
                    {
                        // Cancelling ends the wait of callers through their linked token; the
                        // source is kept until the next start or Dispose.
                        _cancelQuerySource.Cancel();
                    }
                }
            }
        }

        public async Task<Model.Location> RetrieveUserLocationAsync(CancellationToken cancellationToken)
        {
            try
            {
                if (!Running) return null;

                TaskCompletionSource<Location> tcs = new TaskCompletionSource<Location>();

                using (CancellationTokenSource linkedToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken,
                _cancelQuerySource.Token))
                {
                    if (linkedToken.IsCancellationRequested)
                    {
                        return null;
                    }
                    using (linkedToken.Token.Register(() => tcs.TrySetCanceled()))
                    {
                        // The outer await yields whichever task finished first and the inner await
                        // unwraps it; if tcs won, the inner await throws TaskCanceledException,
                        // turned into null below. The lookup itself receives only the caller's
                        // token, so after a stop it may continue but rechecks Running before using
                        // its result.
                        return await await Task.WhenAny(DoRetrieveUserLocationAsync(cancellationToken), tcs.Task);
                    }
                }
            }
            catch (TaskCanceledException)
            {
                return null;
            }
        }

        private async Task<Model.Location> DoRetrieveUserLocationAsync(CancellationToken cancellationToken)
        {
            if (_userLocationService == null) return null;

            // The lock serializes lookups so the cached coordinate, location and timestamp are
            // changed by one caller at a time.
            using (await _locationCacheLock.LockAsync())
            {
                try
                {
                    if (!Running || cancellationToken.IsCancellationRequested) return null;

                    TGeoCoord newCoord = await _userLocationService.GetCurrentLocationAsync(cancellationToken);
                    if (newCoord == null || !Running || cancellationToken.IsCancellationRequested) return null;

                    // Example: a fix 2,000 m from the cached coordinate is the same location; one
                    // 12,000 m away, or any fix with no cached coordinate yet, is not.
                    bool sameLocation = _cachedLocationCoordinate != null &&
                                        _userLocationService.CalculateDistanceMeters(_cachedLocationCoordinate, newCoord) <
                                        MinLocationRecalculationDistanceMeters;

                    // A cache miss is a cached result for the same place whose Region and City are
                    // both empty.
                    bool cacheMiss = sameLocation &&
                                         (_cachedLocation != null && string.IsNullOrEmpty(_cachedLocation.Region) &&
                                         string.IsNullOrEmpty(_cachedLocation.City));

                    //If same coordinate and there is a cached location that holds info return it.
                    if (sameLocation && !cacheMiss && _cachedLocation != null) return _cachedLocation;

                    //If same coordinate and cache miss and it has been less than 5 seconds since the last move request return the cached location, rather than rerequest.
                    if (sameLocation && cacheMiss)
                    {
                        // Example: a move stamps the time at t; an empty result asked for at t+3 s
                        // is returned as is, while at t+8 s the coordinate is geocoded again.
                        if ((DateTimeOffset.UtcNow - _previousNewCoordinateGeocodeRequestTime).TotalSeconds < 5)
                        {
                            return _cachedLocation;
                        }
                    }

                    //Store the previous time we requested a new coordinate to be geocoded
                    if (!sameLocation)
                    {
                        _previousNewCoordinateGeocodeRequestTime = DateTimeOffset.UtcNow;
                    }
                    //Cache the new coordinate
                    _cachedLocationCoordinate = newCoord;

                    Location newLocation = await _reverseGeocodingService.ReverseGeocodeLocationAsync(newCoord, cancellationToken);
                    if (newLocation != null)
                    {
                        return _cachedLocation = newLocation;
                    }
                    return null;
                }
                catch (TaskCanceledException)
                {
                    //task was cancelled ... do nothing here
                }
                catch (Exception)
                {
                }
                // Any failure, including a cancelled geocode, is reported as null rather than
                // thrown.
                return null;
            }
        }
    }
}

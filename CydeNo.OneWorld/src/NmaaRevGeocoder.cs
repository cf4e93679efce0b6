#if WINDOWS_PHONE || WINDOWS_DESKTOP
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Windows;
using Windows.Foundation;
using Nokia.CALTATO;
using ILocation = Nokia.CALTATO.ILocation;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// This is a wrapper class which uses the NMAA reverse geocoding provider.
    /// </summary>
    internal class NmaaRevGeocoder : IReverseGeocoder
    {
        /// <summary>
        /// Error code reported by the finder when a request was canceled.
        /// </summary>
        private const int CanceledRequestErrorCode = -6998;

        /// <summary>
        /// Error code reported by the finder when a request produced no result.
        /// </summary>
        private const int NoResultErrorCode = -6999;

        /// <summary>
        /// This Dictionary contains a mapping between the unique numeric identifier of
        /// the NMAA reverse geocoding request object and the unique identifier of the
        /// reverse geocoding request that the application should see. The key is known
        /// only after the NMAA reverse geocoding request is processed, therefore this
        /// mapping is neccesary.
        /// </summary>
        private readonly Dictionary<uint, Guid> mosGuidMatcher;

        /// <summary>
        /// This Dictionary contains a mapping between the unique numeric identifier of
        /// the NMAA reverse geocoding request object and the actual reverse geocoding
        /// request object.
        /// </summary>
        private readonly Dictionary<uint, ReverseGeocodeRequest> mosRequestsMatcher;

        /// <summary>
        /// The NMAA 'Finder' object.
        /// </summary>
        private IFinder finder;

        /// <summary>
        /// Constructor
        /// </summary>
        public NmaaRevGeocoder()
        {
            var runtime = NmaaRuntime.Current;
            this.mosGuidMatcher = new Dictionary<uint, Guid>();
            this.mosRequestsMatcher = new Dictionary<uint, ReverseGeocodeRequest>();
        }

        /// <summary>
        /// Gets or sets the reverse geocoding mode. Online, Disabled, Hybrid or
        /// Offline.
        /// </summary>
        public ReverseGeoCoderMode Mode
        {
            get;
            set;
        }

        /// <summary>
        /// <see cref="IReverseGeocoder.GetReverseLookup(GeoCoordinate location)"/>
        /// </summary>
        /// <param name="location">The starting location of the reverse lookup.</param>
        /// <returns>A Guid under which the application will see the response of the 
        /// asynchronous reverse geocoding request.</returns>
        public override Guid GetReverseLookup(GeoCoordinate location)
        {
            var handle = Guid.NewGuid();

            GetReverseLookup(handle, location);

            return handle;
        }

        /// <summary>
        /// <see cref="IReverseGeocoder.GetReverseLookup(Guid gid, GeoCoordinate location)"/>
        /// </summary>
        /// <param name="guid">The guid under which the application will see the response of the 
        /// asychronous reverse geocoding request. Must be unique.</param>
        /// <param name="location">The starting location of the reverse lookup.</param>
        public override void GetReverseLookup(Guid guid, GeoCoordinate location)
        {
            var mode = (Mode == ReverseGeoCoderMode.Offline || Mode == ReverseGeoCoderMode.Hybrid) ? SearchType.Offline : SearchType.Online;
            GetReverseLookup(guid, location, mode);
        }

        /// <summary>
        /// <see cref="IReverseGeocoder.CancelReverseLookup(Guid gid)"/>
        /// </summary>
        /// <param name="gid">A previously generated Guid identifying the specific
        /// reverse geocoding request the application wants to cancel.</param>
        public override void CancelReverseLookup(Guid gid)
        {
            lock (this.mosGuidMatcher)
            {
                if (mosGuidMatcher.ContainsValue(gid) && finder != null)
                {
                    foreach (var key in mosGuidMatcher.Keys)
                    {
                        if (mosGuidMatcher[key] == gid)
                        {
                            finder.Cancel(mosRequestsMatcher[key]);
                            break;
                        }
                    }
                }
            }
        }

        private void GetReverseLookup(Guid gid, GeoCoordinate location, SearchType mode)
        {
            if (location == null)
                throw new NullReferenceException("The geo coordinate must be set");

            if (finder != null)
            {
                finder.Cancel();
                finder = null;
            }

            this.finder = new Finder();
            this.finder.RetryMode = FinderRetryMode.OnSwitchOfflineMode;
            this.finder.OfflineSwitchTimeout = 15000;
            this.finder.ResultAvailableEvent += this.OnResultAvailable;

            var request = new ReverseGeocodeRequest(mode, new GeoCoordinates(location.Latitude, location.Longitude));
            mosRequestsMatcher.Remove(request.Id);
            mosRequestsMatcher.Add(request.Id, request);
            mosGuidMatcher.Remove(request.Id);
            mosGuidMatcher.Add(request.Id, gid);

            this.finder.DoRequest(request);
        }

        private void OnResultAvailable(IFinder sender, IFinderResultArgs finderResultArgs)
        {
            if (sender != null)
            {
                sender.ResultAvailableEvent -= this.OnResultAvailable;
            }

            var resultId = finderResultArgs.Id;
            GeoCoordinate startLocation;
            if (mosGuidMatcher.ContainsKey(resultId))
            {
                var handle = mosGuidMatcher[resultId];

                mosGuidMatcher.Remove(resultId);
                if (mosRequestsMatcher.ContainsKey(resultId))
                {
                    var request = mosRequestsMatcher[resultId];
                    mosRequestsMatcher.Remove(resultId);
                    startLocation = new GeoCoordinate(request.Position.Latitude, request.Position.Longitude);
                    if (finderResultArgs.ErrorCode != FinderError.None)
                    {
                        if ((int)finderResultArgs.ErrorCode == CanceledRequestErrorCode)
                        {
                            FireLookupRequestCanceled(new RevGeoEntityEventArgs(handle, startLocation));
                        }
                        else if ((int)finderResultArgs.ErrorCode == NoResultErrorCode)
                        {
                            FireLookupResultReady(new RevGeoEntityEventArgs(handle, startLocation, new KeyNotFoundException()));
                        }
                        else
                        {
                            FireLookupResultReady(new RevGeoEntityEventArgs(handle, startLocation,
                                new InvalidOperationException("Reverse geocoding failed with error code " + finderResultArgs.ErrorCode)));
                        }

                        return;
                    }

                    if (finderResultArgs.Results.Count < 1)
                    {
                        if (this.Mode == ReverseGeoCoderMode.Hybrid && request.SearchType == SearchType.Offline)
                        {
                            Deployment.Current.Dispatcher.BeginInvoke(() =>
                                {
                                    var requestCoordinate = new GeoCoordinate(request.Position.Latitude, request.Position.Longitude);
                                    this.GetReverseLookup(handle, requestCoordinate, SearchType.Online);
                                });
                        }
                        else
                        {
                            FireLookupResultReady(new RevGeoEntityEventArgs(handle, startLocation, new KeyNotFoundException()));
                        }

                        return;
                    }

                    // An offline result without a city name is retried online in hybrid mode.
                    if (this.Mode == ReverseGeoCoderMode.Hybrid
                        && request.SearchType == SearchType.Offline
                        && string.IsNullOrEmpty(finderResultArgs.Results[0].CityName))
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            var requestCoordinate = new GeoCoordinate(request.Position.Latitude, request.Position.Longitude);
                            this.GetReverseLookup(handle, requestCoordinate, SearchType.Online);
                        });
                        return;
                    }

                    FireLookupResultReady(this.RevGeoLookupArgsFromILocation(handle, startLocation, finderResultArgs.Results[0]));
                }
            }
        }

        private RevGeoEntityEventArgs RevGeoLookupArgsFromILocation(Guid requestId, GeoCoordinate startLocation, ILocation location)
        {
            string categoryId = null;
            string name = null;
            if (!string.IsNullOrEmpty(location.PlaceCategory))
            {
                name = location.PlaceCategory;
                categoryId = location.PlaceCategoryId;
            }

            return new RevGeoEntityEventArgs(requestId, startLocation, new RevGeoEntity(new GeoCoordinate(location.GeoCoordinate.Latitude,
                location.GeoCoordinate.Longitude), location.PlaceName, new Address
                {
                    CountryName = location.CountryName,
                    CountryCode = location.CountryCode,
                    City = location.CityName,
                    District = location.DistrictName,
                    HouseNumber = location.HouseNumber,
                    PostalCode = location.PostalCode,
                    State = location.StateName,
                    Street = location.StreetName,
                    County = location.NeighborhoodName
                }, categoryId, name));
        }
    }
}
#endif

/*
 * Reverse-geocodes a coordinate with a finder created from the provider taken at construction,
 * awaiting the finder's result event through AsyncHelper. ReverseGeoCode runs one search, online
 * or offline by mode, may repeat it online, then drops a destination lying beyond an optional
 * distance limit. The finder field holds the latest finder, which CancelAll cancels.
 */
using System;
using System.Device.Location;
using System.Threading.Tasks;
using Drive.Factories.Interfaces;
using Drive.Services.Interfaces;
using Drive.Utils;
using Nokia.CALTATO;
using Windows.Foundation;

namespace Drive.Services
{
    public partial class ReverseGeoCoder : IReverseGeoCoder
    {
        private readonly INmaaProvider nmaa;

        private IFinder finder;

        public ReverseGeoCoder()
        {
            nmaa = ApplicationContext.Nmaa;
        }

        public async Task<ReverseGeoCodeResult> ReverseGeoCode(
            GeoCoordinate geoCoordinates,
            ReverseGeocodingMode mode,
            int onlineTimeoutMs = 10000,
            int regionLimitInMeters = 0)
        {
            var online = mode == ReverseGeocodingMode.OnlineOffline;
            // OnlineOffline starts with an online search; any other mode starts offline.
            var result = await DoReverseGeoCode(geoCoordinates, online, onlineTimeoutMs);

            // The online retry happens only in OfflineOnline mode after the offline search
            // returned no destination, and not for the no-network or not-authenticated errors.
            if (result.Destination == null &&
                mode == ReverseGeocodingMode.OfflineOnline &&
                result.Error != FinderError.RequestFailedNoNetwork &&
                result.Error != FinderError.RequestFailedNotAuthenticated)
            {
                result = await DoReverseGeoCode(geoCoordinates, true, onlineTimeoutMs);
            }

            // With a limit of 500 and a destination 620 m away, the destination is cleared; a
            // limit of 0 or less disables the check.
            if (regionLimitInMeters > 0 && result.Destination != null && result.Destination.Position.GetDistanceTo(geoCoordinates) > regionLimitInMeters)
            {
                result.ClearDestination();
            }

            return result;
        }

        public void CancelAll()
        {
            if (finder != null)
                finder.CancelAll();
        }

        private async Task<ReverseGeoCodeResult> DoReverseGeoCode(GeoCoordinate geoCoordinates, bool online, int onlineTimeoutMs)
        {
            // Each call creates a new finder and overwrites the field, so CancelAll reaches only
            // the most recent one.
            finder = nmaa.CreateFinder();
            finder.OfflineSwitchTimeout = onlineTimeoutMs;
            finder.RetryMode = FinderRetryMode.Default;

            var searchType = online
                ? SearchType.OnlineRemoteWithReverseGeocoding
                : SearchType.OfflineLocal;
            var request = nmaa.CreateReverseGeocodeRequest(searchType, geoCoordinates.ToNMAACoordinates());
            // Completes on the result event whose Id matches this request, so results for other
            // requests are ignored.
            var eventArgs = await AsyncHelper.ExecuteAsync<IFinder, IFinderResultArgs>(
                e => e.Id == request.Id,
                () => finder.DoRequest(request),
                SubscribeResultAvailable, UnsubscribeResultAvailable);
            return new ReverseGeoCodeResult(eventArgs);
        }

        private void SubscribeResultAvailable(TypedEventHandler<IFinder, IFinderResultArgs> handler)
        {
            var currentFinder = finder;
            currentFinder.ResultAvailableEvent += handler;
        }

        private void UnsubscribeResultAvailable(TypedEventHandler<IFinder, IFinderResultArgs> handler)
        {
            // The handler is detached from the finder that is current when the result arrives.
            finder.ResultAvailableEvent -= handler;
        }
    }
}

using System;
using System.Device.Location;
using System.Threading;
using System.Threading.Tasks;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Reverse geocoding for the application: hands requests to the engine's reverse geocoder in the
    /// given mode and passes its results and cancellations on.
    /// </summary>
    public class RevGeoCoderService
    {
        private readonly NmaaRevGeocoder geocoder;

        /// <summary>
        /// A service in the default (hybrid) mode.
        /// </summary>
        public RevGeoCoderService() : this(ReverseGeoCoderMode.Hybrid)
        {
        }

        public RevGeoCoderService(ReverseGeoCoderMode mode)
        {
            this.geocoder = new NmaaRevGeocoder { Mode = mode };
            this.geocoder.LookupResultReady += (s, e) =>
            {
                var handler = this.LookupResultReady;
                if (handler != null)
                {
                    handler(this, e);
                }
            };
        }

        /// <summary>
        /// Fired with the result of a lookup; a failed lookup carries its Error and no RevGeoEntity.
        /// </summary>
        public event EventHandler<RevGeoEntityEventArgs> LookupResultReady;

        /// <summary>
        /// Starts a lookup of the location; the handle comes back as the RequestId of the result.
        /// </summary>
        public Guid GetReverseLookup(GeoCoordinate location)
        {
            return this.geocoder.GetReverseLookup(location);
        }

        public void CancelReverseLookup(Guid handle)
        {
            this.geocoder.CancelReverseLookup(handle);
        }

        /// <summary>
        /// Looks the location up with a geocoder of its own (the lookups of other callers do not cancel it) and
        /// returns the entity found, or null when nothing was found.
        /// </summary>
        public Task<RevGeoEntity> GetReverseLookupAsync(GeoCoordinate location, CancellationToken cancellationToken = default(CancellationToken))
        {
            var completion = new TaskCompletionSource<RevGeoEntity>();
            var geocoder = new NmaaRevGeocoder { Mode = this.geocoder.Mode };
            var handle = Guid.Empty;
            EventHandler<RevGeoEntityEventArgs> onResult = null;
            EventHandler<RevGeoEntityEventArgs> onCanceled = null;
            onResult = (s, e) =>
            {
                if (e.RequestId != handle)
                {
                    return;
                }

                geocoder.LookupResultReady -= onResult;
                geocoder.LookupRequestCanceled -= onCanceled;
                completion.TrySetResult(e.RevGeoEntity);
            };
            onCanceled = (s, e) =>
            {
                if (e.RequestId != handle)
                {
                    return;
                }

                geocoder.LookupResultReady -= onResult;
                geocoder.LookupRequestCanceled -= onCanceled;
                completion.TrySetCanceled();
            };
            geocoder.LookupResultReady += onResult;
            geocoder.LookupRequestCanceled += onCanceled;
            handle = Guid.NewGuid();
            cancellationToken.Register(() =>
            {
                geocoder.CancelReverseLookup(handle);
                completion.TrySetCanceled();
            });
            geocoder.GetReverseLookup(handle, location);
            return completion.Task;
        }

        /// <summary>
        /// Looks the locations up one after the other; the entity of a
        /// location without an address is null.
        /// </summary>
        public async Task<RevGeoEntity[]> GetReverseLookupAsync(GeoCoordinate[] locations)
        {
            var entities = new RevGeoEntity[locations.Length];
            for (int i = 0; i < locations.Length; i++)
            {
                entities[i] = await this.GetReverseLookupAsync(locations[i]);
            }

            return entities;
        }
    }
}

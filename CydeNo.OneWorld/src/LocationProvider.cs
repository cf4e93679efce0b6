using System;
using System.Device.Location;
using System.Windows;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// The location provider.
    /// </summary>
    internal class LocationProvider : ILocationSource, IDisposable
    {
        /// <summary>
        /// The status weak listener.
        /// </summary>
        private WeakEventListener<LocationProvider, object, LocationStatus> statusWeakListener;

        /// <summary>
        /// The location change weak event listener.
        /// </summary>
        private WeakEventListener<LocationProvider, object, GeoCoordinate> locChangeWeakEventListener;

        /// <summary>
        /// The location source.
        /// </summary>
        private ILocationSource locationSource;

        /// <summary>
        /// The location changed.
        /// </summary>
        private EventHandler<GeoCoordinate> locationChanged = (param0, param1) => { };
 
        /// <summary>
        /// The status changed.
        /// </summary>
        private EventHandler<LocationStatus> statusChanged = (param0, param1) => { };

        /// <summary>
        /// Occurs when location changed.
        /// </summary>
        public event EventHandler<GeoCoordinate> LocationChanged
        {
            add
            {
                this.locationChanged = (EventHandler<GeoCoordinate>)Delegate.Combine(this.locationChanged, value);
            }

            remove
            {
                this.locationChanged = (EventHandler<GeoCoordinate>)Delegate.Remove(this.locationChanged, value);
            }
        }

        /// <summary>
        /// Occurs when status changed.
        /// </summary>
        public event EventHandler<LocationStatus> StatusChanged
        {
            add
            {
                this.statusChanged = (EventHandler<LocationStatus>)Delegate.Combine(this.statusChanged, value);
            }

            remove
            {
                this.statusChanged = (EventHandler<LocationStatus>)Delegate.Remove(this.statusChanged, value);
            }
        }

        /// <summary>
        /// Gets the location.
        /// </summary>
        /// <value>The location.</value>
        public GeoCoordinate Location
        {
            get
            {
                return this.locationSource != null ? this.locationSource.Location : null;
            }
        }

        /// <summary>
        /// Gets the status.
        /// </summary>
        /// <value>The status.</value>
        public LocationStatus Status
        {
            get { return this.locationSource != null ? this.locationSource.Status : LocationStatus.Disabled; }
        }

        /// <summary>
        /// Gets or sets the update time interval.
        /// </summary>
        /// <value>The update time interval.</value>
        public TimeSpan UpdateTimeInterval
        {
            get { return this.locationSource != null ? this.locationSource.UpdateTimeInterval : TimeSpan.FromMilliseconds(0); }
            set { if (this.locationSource != null) this.locationSource.UpdateTimeInterval = value; }
        }

        /// <summary>
        /// Gets or sets the update distance threshold.
        /// </summary>
        /// <value>The update distance threshold.</value>
        public double UpdateDistanceThreshold
        {
            get { return this.locationSource != null ? this.locationSource.UpdateDistanceThreshold : 0; }
            set { if (this.locationSource != null) this.locationSource.UpdateDistanceThreshold = value; }
        }

        /// <summary>
        /// Gets the location source.
        /// </summary>
        /// <value>The location source.</value>
        public ILocationSource LocationSource
        {
            get { return this.locationSource; }
        }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public void Start()
        {
            if (this.locationSource == null)
            {
                return;
            }

            this.InternalStart();
        }

        /// <summary>
        /// Stops this instance.
        /// </summary>
        public void Stop()
        {
            if (this.locationSource == null)
            {
                return;
            }

            this.InternalStop();
            // Stop raises StatusChanged with the source's status after stopping it, even when the
            // status did not change.
            this.OnStatusChanged(this.locationSource.Status);
        }

        /// <summary>
        /// Registers the location source.
        /// </summary>
        /// <param name="source">The source.</param>
        public void RegisterLocationSource(ILocationSource source)
        {
            // Registering the current source again, or this provider itself, is ignored;
            // registering itself would make the provider listen to its own events.
            if (this.locationSource == source || this == source)
            {
                return;
            }

            // A missing source counts as Disabled, so going from no source to a disabled source
            // raises no status event.
            var previousStatus = LocationStatus.Disabled;
            var currentStatus = LocationStatus.Disabled;

            if (this.locationSource != null)
            {
                previousStatus = this.locationSource.Status;
                this.InternalStop();
            }

            this.locationSource = source;

            // The new source is started only if the old one was not Disabled; a provider that was
            // never running stays stopped after the swap.
            if (previousStatus != LocationStatus.Disabled)
            {
                // We need to restart with the new location source.
                if (this.locationSource != null)
                {
                    this.InternalStart();
                    currentStatus = this.locationSource.Status;
                }
            }
            else if (this.locationSource != null)
            {
                currentStatus = this.locationSource.Status;
            }

            // StatusChanged fires only when the status really differs across the swap, for example
            // Ready to Disabled when the source is set to null.
            if (currentStatus != previousStatus)
            {
                this.OnStatusChanged(currentStatus);
            }
        }
        #region IDisposable (LocationProvider)

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            // After Dispose the source is null, so Start and Stop return early and the properties
            // give their defaults.
            this.InternalStop();
            this.locationSource = null;
        }

        #endregion

        /// <summary>
        /// Internals the start.
        /// </summary>
        private void InternalStart()
        {
            // Unbinding first keeps a repeated start from attaching the same listeners twice and
            // so raising each event twice.
            this.UnbindLocationSource();
            this.BindLocationSource();
            this.locationSource.Start();
        }

        /// <summary>
        /// Internals the stop.
        /// </summary>
        private void InternalStop()
        {
            if (this.locationSource == null)
            {
                return;
            }
            this.UnbindLocationSource();
            this.locationSource.Stop();
        }

        /// <summary>
        /// Binds the location source.
        /// </summary>
        private void BindLocationSource()
        {
            // The listeners are made once and reused, so unbinding can detach exactly the
            // delegates that were attached.
            if (this.locChangeWeakEventListener == null)
            {
                this.locChangeWeakEventListener = new WeakEventListener<LocationProvider, object, GeoCoordinate>(this)
                {
                    OnEventAction = (i, o, e) => i.OnLocationChanged()
                };
            }

            if (this.statusWeakListener == null)
            {
                this.statusWeakListener = new WeakEventListener<LocationProvider, object, LocationStatus>(this)
                {
                    OnEventAction = (i, s, e) => i.OnStatusChanged(e)
                };
            }

            // Don't get involved with the underlying event of competent location source
            // use weak event listener instead
            this.locationSource.LocationChanged += this.locChangeWeakEventListener.OnEvent;
            this.locationSource.StatusChanged += this.statusWeakListener.OnEvent;
        }

        /// <summary>
        /// Called when location changed.
        /// </summary>
        private void OnLocationChanged()
        {
            Deployment.Current.Dispatcher.EnsureSync(() =>
            {
                if (this.locationSource != null)
                {
                    // The location is read from the source when the dispatched call runs, not
                    // taken from the event, so it is the newest value; nothing is raised if the
                    // source was cleared first.
                    this.locationChanged(this, this.locationSource.Location);
                }
            });
        }

        /// <summary>
        /// Called when status changed.
        /// </summary>
        /// <param name="stat">The stat.</param>
        private void OnStatusChanged(LocationStatus stat)
        {
            // Status events are raised through the UI dispatcher so subscribers can touch UI
            // objects.
            Deployment.Current.Dispatcher.EnsureSync(() =>
            {
                this.statusChanged(this, stat);
            });
        }

        /// <summary>
        /// Unbinds the location source.
        /// </summary>
        private void UnbindLocationSource()
        {
            if (this.locationSource == null)
            {
                return;
            }

            if (this.locChangeWeakEventListener != null)
            {
                this.locationSource.LocationChanged -= this.locChangeWeakEventListener.OnEvent;
            }

            if (this.statusWeakListener != null)
            {
                this.locationSource.StatusChanged -= this.statusWeakListener.OnEvent;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using Microsoft.Phone.Info;
using Microsoft.Phone.Maps;
using Microsoft.Phone.Shell;
using Nokia.CALTATO;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Global instance that holds the <see cref="IRuntime"/> object. Use this class to interact with native code.
    /// <para/>
    /// This class also provides convenience methods for interacting with these interaces.
    /// </summary>
    internal class NmaaRuntime
    {
        /// <summary>
        /// Lazy builds the single instance once, on first use of Current, so native runtime setup
        /// happens only when it is first needed.
        /// </summary>
        private static readonly Lazy<NmaaRuntime> PrivateInstance = new Lazy<NmaaRuntime>(() => new NmaaRuntime());

        /// <summary>
        /// The native runtime instance.
        /// </summary>
        private readonly IRuntime runtime;

        /// <summary>
        /// List of objects that had read position sensors access.
        /// </summary>
        private readonly List<WeakReference> sensorsRefs = new List<WeakReference>();

        /// <summary>
        /// Thread synchronization object.
        /// </summary>
        private readonly object sensorsLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="NmaaRuntime"/> class.
        /// </summary>
        private NmaaRuntime()
        {
            // pre-activate the maps settings
            var isMapsDisabled = MapsSettings.IsMapsDisabled;

            // When the device does not report PhysicalScreenResolution, zero width and height are
            // passed to the native runtime.
            var res = default(Size);

            try
            {
                res = (Size)DeviceExtendedProperties.GetValue("PhysicalScreenResolution");
            }
            catch (ArgumentOutOfRangeException)
            {
                res = new Size(0, 0);
            }

            this.runtime = Nokia.CALTATO.Runtime.GetInstance(new UiThreadDispatcher(),
                new AssemblyName(Assembly.GetExecutingAssembly().FullName).Version.ToString(), (int)res.Width,
                (int)res.Height);

            // update the online status - the NetworkConnectivityChanged event handler has to be registered
            // AFTER the runtime has been created
            var weakListener = new WeakEventListener<NmaaRuntime, object, EventArgs>(this)
                {
                    OnEventAction = (i, s, e) => i.UpdateNetworkAvailability()
                };
            // The weak listener lets the connectivity service keep this object from being
            // collected through the event subscription.
            NetworkConnectivityService.Current.NetworkConnectivityChanged += weakListener.OnEvent;
            // Sets the first online state now, because the event only reports later changes.
            this.UpdateNetworkAvailability();

            // register to the standard Phone events
            PhoneApplicationService.Current.Activated += this.OnApplicationActivated;
            // Deactivated pauses and Activated resumes the native runtime; Closing exits it for
            // good.
            PhoneApplicationService.Current.Deactivated += this.OnApplicationDeactivated;
            PhoneApplicationService.Current.Closing += this.OnApplicationClosing;
        }

        /// <summary>
        /// Gets current instance of <see cref="NmaaRuntime"/> class <para/>
        /// <value>The current <see cref="NmaaRuntime"/> object</value>.
        /// </summary>
        public static NmaaRuntime Current
        {
            get { return PrivateInstance.Value; }
        }

        /// <summary>
        /// Gets the actual runtime object.
        /// </summary>
        /// <value>The runtime object.</value>
        public IRuntime Runtime
        {
            get
            {
                return this.runtime;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is positioning disabled globally.
        /// </summary>
        /// <value><c>true</c> if this instance is positioning disabled globally; otherwise, <c>false</c>.</value>
        public bool IsPositioningDisabledGlobally
        {
            get 
            { 
                // False when the runtime has no sensors object, so a missing sensor is not
                // reported as disabled system-wide.
                return (this.Runtime.Sensors != null && this.Runtime.Sensors.Status == PositioningStatus.DisabledSystemWide); 
            }
        }

        /// <summary>
        /// Enables or disables positioning providing sensors to this instance.
        /// </summary>
        /// <param name="enable">If set to <c>true</c> [enable].</param>
        /// <param name="caller">The caller.</param>
        public void EnableSensorsPositioning(bool enable, object caller)
        {
            // Positioning stays on while at least one caller is registered; it is switched off
            // only when the last caller releases it.
            lock (this.sensorsLock)
            {
                if (enable)
                {
                    AcquireSensors(caller);
                    this.runtime.Sensors.PositioningEnabled = true;
                }
                else
                {
                    ReleaseSensors(caller);
                    if (this.sensorsRefs.Count == 0)
                    {
                        this.runtime.Sensors.PositioningEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Registers the caller as a user of the positioning sensors.
        /// </summary>
        /// <param name="caller">The caller.</param>
        /// <returns>Wrapper to obtain Positioning Sensors Access.</returns>
        private ISensorsAccess AcquireSensors(object caller)
        {
            lock (this.sensorsLock)
            {
                this.CleanDeadReferences();
                // A caller is stored at most once, so enabling twice and disabling once turns
                // positioning off for it.
                if (!this.sensorsRefs.Any(weakReference =>
                    weakReference.IsAlive && weakReference.Target == caller))
                {
                    // Callers are held weakly; a caller collected without disabling drops out at
                    // the next cleanup and no longer keeps positioning on.
                    this.sensorsRefs.Add(new WeakReference(caller));
                }

                return this.runtime.Sensors;
            }
        }

        /// <summary>
        /// Unregisters the caller as a user of the positioning sensors.
        /// </summary>
        /// <param name="caller">The caller of <see cref="NmaaRuntime.AcquireSensors"/>.</param>
        private void ReleaseSensors(object caller)
        {
            lock (this.sensorsLock)
            {
                // Dead references are cleared first so the count checked after release includes
                // only live callers.
                this.CleanDeadReferences();
                var wr = this.sensorsRefs.FirstOrDefault(weakReference => weakReference.Target == caller);
                this.sensorsRefs.Remove(wr);
            }
        }

        /// <summary>
        /// Purge the dead references.
        /// </summary>
        private void CleanDeadReferences()
        {
            this.sensorsRefs.RemoveAll(weakReference => !weakReference.IsAlive);
        }

        /// <summary>
        /// Handled the event when application is activated.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="ActivatedEventArgs"/> instance containing the event data.</param>
        private void OnApplicationActivated(object sender, ActivatedEventArgs args)
        {
            if (this.runtime == null)
            {
                return;
            }

            this.runtime.Resume();
        }

        /// <summary>
        /// Handled the event when application is deactivated.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="DeactivatedEventArgs"/> instance containing the event data.</param>
        private void OnApplicationDeactivated(object sender, DeactivatedEventArgs args)
        {
            if (this.runtime == null)
            {
                return;
            }

            this.runtime.Pause();
        }

        /// <summary>
        /// Handled the event when application is closing.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="ClosingEventArgs"/> instance containing the event data.</param>
        private void OnApplicationClosing(object sender, ClosingEventArgs args)
        {
            if (this.runtime == null)
            {
                return;
            }

            this.runtime.Exit();
        }

        /// <summary>
        /// Updates the network availability.
        /// </summary>
        private void UpdateNetworkAvailability()
        {
            // The runtime is online only when the connectivity service reports Online; any other
            // mode sets it offline.
            this.runtime.Connection.Online = (NetworkConnectivityService.Current.CurrentNetworkMode == NetworkConnectivityService.NetworkMode.Online);
        }
    }
}

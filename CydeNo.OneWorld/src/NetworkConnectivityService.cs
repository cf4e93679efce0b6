/*
 * Tracks the device's network state as three properties (mode, type and roaming) on one lazily
 * created instance, and raises NetworkConnectivityChanged only when a refresh changes at least one
 * of them. The constructor subscribes weak listeners to app activation, app deactivation and
 * network availability changes, then takes a first reading. While the app is deactivated the
 * network-change subscription is dropped; on activation it is added back and the state is re-read,
 * so changes made in between are still reported. UpdateNetworkInfo is the one place where the
 * state is computed, from the connected interface list and the DeviceNetworkInformation flags.
 */
using System.Linq;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Shell;
using System;
using System.Device.Location;
using System.Windows;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Service to identify network, mode and roaming availability
    /// </summary>
    internal class NetworkConnectivityService : IDisposable
    {
        /// <summary>
        /// Event is fired when network connectivity changed
        /// </summary>
        public event EventHandler NetworkConnectivityChanged = delegate { };

        /// <summary>
        /// Static instance of this NetworkConnectivityService
        /// </summary>
        public static NetworkConnectivityService Current
        {
            // The Lazy wrapper builds the instance on first access, and building it starts the
            // service, so merely reading Current subscribes to the system events.
            get { return PrivateInstance.Value; }
        }

        /// <summary>
        /// mode of network reachable states
        /// </summary>
        internal enum NetworkMode
        {
            /// <summary>
            /// No network is avaliable
            /// </summary>
            Offline,

            /// <summary>
            /// Currently using network
            /// </summary>
            Online,

            /// <summary>
            /// Online over a cellular connection.
            /// </summary>
            Cellular,

            /// <summary>
            /// These aliases share the numeric values of Offline and Online, so for example
            /// NetworkMode.None == NetworkMode.Offline is true.
            /// </summary>
            None = Offline,
            Off = Offline,
            OFFLINE = Offline,
            ONLINE = Online
        };

        /// <summary>
        /// Network Types, differentiate its reachable state and reachable mode
        /// </summary>
        internal enum NetworkType
        {
            /// <summary>
            /// Unknown
            /// </summary>
            Unknown,

            /// <summary>
            /// MobileBroadband
            /// </summary>
            MobileBroadband,

            /// <summary>
            /// WiFi network
            /// </summary>
            Wifi
        };

        /// <summary>
        /// Reachable status
        /// </summary>
        public NetworkMode CurrentNetworkMode { get; private set; }

        /// <summary>
        /// Reachbale type
        /// </summary>
        public NetworkType CurrentNetworkType { get; private set; }

        /// <summary>
        /// Determine if roaming is enabled for mobile data and it is in roaming area
        /// </summary>
        public bool IsInRoaming { get; private set; }

        /// <summary>
        /// Lazy's default thread-safety mode lets only one thread run the factory, so concurrent
        /// first reads of Current still create a single instance.
        /// </summary>
        private static readonly Lazy<NetworkConnectivityService> PrivateInstance = new Lazy<NetworkConnectivityService>(() => new NetworkConnectivityService());

        /// <summary>
        /// Private Constructor
        /// </summary>
        private NetworkConnectivityService()
        {
            StartService();
        }

        /// <summary>
        /// The finalizer and Dispose both call StopService; removing a delegate that is no longer
        /// subscribed is a no-op, so running both does no harm.
        /// </summary>
        ~NetworkConnectivityService()
        {
            StopService();
        }

        public void Dispose()
        {
            StopService();
        }

        /// <summary>
        /// Returns true only for a connected Ethernet interface of subtype Desktop_PassThru whose
        /// bandwidth is not -1.
        /// </summary>
        public bool IsConnectionInPassThruMode()
        {
            return new NetworkInterfaceList().Any( info => info.InterfaceState == ConnectState.Connected &&
                                                            info.InterfaceType == NetworkInterfaceType.Ethernet &&
                                                            info.InterfaceSubtype == NetworkInterfaceSubType.Desktop_PassThru &&
                                                            info.Bandwidth > -1 );
        }

        /// <summary>
        /// The listeners are kept in fields so that the same OnEvent delegates can later be removed
        /// from the events.
        /// </summary>
        WeakEventListener<NetworkConnectivityService,object, ActivatedEventArgs> activatedWeakEvent;
        WeakEventListener<NetworkConnectivityService, object, DeactivatedEventArgs> deactivatedWeakEvent;
        WeakEventListener<NetworkConnectivityService, object, NetworkNotificationEventArgs> networkChangedWeakEvent;

        void StartService()
        {
            activatedWeakEvent = new WeakEventListener<NetworkConnectivityService,object, ActivatedEventArgs>(this)
            {
                OnEventAction = (i, s, e) => i.OnApplicationActivated()
            };
            deactivatedWeakEvent = new WeakEventListener<NetworkConnectivityService, object, DeactivatedEventArgs>(this)
            {
                OnEventAction = (i, s, e) => i.OnApplicationDeactivated()
            };
            networkChangedWeakEvent = new WeakEventListener<NetworkConnectivityService, object, NetworkNotificationEventArgs>(this)
            {
                OnEventAction = (i, s, e) => i.OnNetworkAvailabilityChanged(e)
            };

            // Subscribing happens before the first reading, so a change right after it is not
            // missed; the result of that first reading raises no event.
            PhoneApplicationService.Current.Activated += activatedWeakEvent.OnEvent;
            PhoneApplicationService.Current.Deactivated += deactivatedWeakEvent.OnEvent;
            DeviceNetworkInformation.NetworkAvailabilityChanged += networkChangedWeakEvent.OnEvent;

            UpdateNetworkInfo();
        }

        void StopService()
        {
            PhoneApplicationService.Current.Activated -= activatedWeakEvent.OnEvent;
            PhoneApplicationService.Current.Deactivated -= deactivatedWeakEvent.OnEvent;
            DeviceNetworkInformation.NetworkAvailabilityChanged -= networkChangedWeakEvent.OnEvent;
        }

        void OnApplicationActivated()
        {
            DeviceNetworkInformation.NetworkAvailabilityChanged += networkChangedWeakEvent.OnEvent;

            // The event is raised only if the re-read state differs from the state held before
            // activation.
            if (UpdateNetworkInfo())
            {
                NetworkConnectivityChanged(this, EventArgs.Empty);
            }
        }

        void OnApplicationDeactivated()
        {
            DeviceNetworkInformation.NetworkAvailabilityChanged -= networkChangedWeakEvent.OnEvent;
        }

        void OnNetworkAvailabilityChanged(NetworkNotificationEventArgs e)
        {
            if (UpdateNetworkInfo())
            {
                NetworkConnectivityChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Update reachability information
        /// </summary>
        /// <returns>Return TRUE if updated any state</returns>
        bool UpdateNetworkInfo()
        {
            // These snapshots are compared with the new values at both return points to decide
            // whether anything changed.
            var oldNetworkMode = CurrentNetworkMode;
            var oldNetworkType = CurrentNetworkType;
            var oldIsInRoaming = IsInRoaming;

            // simulator emulates Wifi connection
            if (Microsoft.Devices.Environment.DeviceType == Microsoft.Devices.DeviceType.Emulator)
            {
                // On the emulator, interfaces are ignored and the state is always online over Wifi
                // with no roaming.
                CurrentNetworkMode = NetworkMode.Online;
                CurrentNetworkType = NetworkType.Wifi;
                IsInRoaming = false;
            }
            else
            {
                // ignore list
                var connectedInterfaces = from info in new NetworkInterfaceList()
                                          where info.InterfaceState == ConnectState.Connected
                                          && info.InterfaceType != NetworkInterfaceType.None
                                          && info.InterfaceType != NetworkInterfaceType.Unknown
                                          && info.Bandwidth > -1
                                          select info;

                // isMobileBroadband starts true and is ANDed for each interface, so it stays true
                // only if every connected interface is GSM or CDMA, and also when none is
                // connected. For example, Wifi plus GSM gives false. roaming is overwritten on
                // each pass, so it reflects the last interface examined, and it becomes false once
                // a non-mobile interface has been seen.
                bool isMobileBroadband = true, roaming = false;
                foreach (var connectedInterface in connectedInterfaces)
                {
                    // analyze network interface
                    isMobileBroadband = isMobileBroadband && (connectedInterface.InterfaceType == NetworkInterfaceType.MobileBroadbandGsm ||
                                               connectedInterface.InterfaceType == NetworkInterfaceType.MobileBroadbandCdma);
                    roaming = isMobileBroadband && connectedInterface.Characteristics == NetworkCharacteristics.Roaming;
                }
                
                // check network availablitiy
                if (DeviceNetworkInformation.IsNetworkAvailable)
                {
                    // check if its a mobile broadband without mobile operator
                    if (!(isMobileBroadband && String.IsNullOrEmpty(DeviceNetworkInformation.CellularMobileOperator)))
                    {
                        // This branch is reached when the network is available, unless every
                        // interface is mobile broadband and the operator name is empty; with no
                        // interfaces and no operator name, control falls through to the offline
                        // checks.
                        CurrentNetworkMode = NetworkMode.Online;
                        CurrentNetworkType = isMobileBroadband ? NetworkType.MobileBroadband : NetworkType.Wifi;
                        IsInRoaming = roaming;
                        // The early return keeps the offline assignments below from overwriting
                        // this online state.
                        return oldNetworkMode != CurrentNetworkMode || oldNetworkType != CurrentNetworkType || oldIsInRoaming != IsInRoaming;
                    }
                }

                // check if mobile broadband is possible but mode is offline
                if (DeviceNetworkInformation.IsWiFiEnabled == false &&
                    DeviceNetworkInformation.IsCellularDataEnabled == true &&
                    string.IsNullOrEmpty(DeviceNetworkInformation.CellularMobileOperator) == false &&
                    DeviceNetworkInformation.IsCellularDataRoamingEnabled == false)
                {
                    // With Wifi off, cellular data on, a known operator and data roaming disabled,
                    // the state is offline mobile broadband and IsInRoaming is set to true
                    // whatever the interfaces reported.
                    CurrentNetworkMode = NetworkMode.Offline;
                    CurrentNetworkType = NetworkType.MobileBroadband;
                    IsInRoaming = true;
                }
                else
                {
                    // is not available or unknown connection type
                    CurrentNetworkMode = NetworkMode.Offline;
                    // Any other case is offline with an unknown type, and roaming keeps the value
                    // left by the interface loop.
                    CurrentNetworkType = NetworkType.Unknown;
                    IsInRoaming = roaming;
                }
            }
            // Returns true if the mode, type or roaming flag differs from its snapshot; callers
            // raise NetworkConnectivityChanged only in that case.
            return oldNetworkMode != CurrentNetworkMode || oldNetworkType != CurrentNetworkType || oldIsInRoaming != IsInRoaming;
        }
    }
}

/*
 * Keeps the runtime's MapSensor in step with app settings and network state. Start pushes the
 * current connection type and enabled state, then subscribes so that later changes to the location
 * setting, the online setting or network availability re-run the same updates. Stop detaches those
 * handlers, then clears the sensor's local data and disables it.
 */
using System;
using Drive.Services.Interfaces;
using Nokia.CALTATO;

namespace Drive.Services
{
    public class MapSensorsService : IMapSensorsService
    {
        private readonly IAppSettingsService appSettings;
        private readonly INetworkInfoService networkInfo;
        

        public MapSensorsService()
        {
			this.appSettings = ApplicationContext.Services.AppSettings;
			this.networkInfo = ApplicationContext.Services.NetworkInfo;
        }

        public void Start()
        {
            this.UpdateConnectionType();
            this.UpdateMapSensorsState();
            // Subscribing last means the current values are applied once even if no change event
            // ever fires.
            this.SubscribeToEvents();
        }

        public void Stop()
        {
            this.UnsubscribeFromEvents();
            this.StopMapSensors();
        }

        private void SubscribeToEvents()
        {
            // Removing the handlers first keeps a repeated Start from attaching each handler a
            // second time.
            this.UnsubscribeFromEvents();
            this.appSettings.LocationEnabledChanged += this.OnAppLocationEnabledChanged;
            this.networkInfo.NetworkAvailabilityChanged += this.OnNetworkAvailabilityChanged;
            this.appSettings.OnlineChanged += this.OnAppOnlineChanged;
        }

        private void UnsubscribeFromEvents()
        {
            this.appSettings.LocationEnabledChanged -= this.OnAppLocationEnabledChanged;
            this.networkInfo.NetworkAvailabilityChanged -= this.OnNetworkAvailabilityChanged;
            this.appSettings.OnlineChanged -= this.OnAppOnlineChanged;
        }
        
        private void UpdateMapSensorsState()
        {            
            if (this.appSettings.LocationEnabled)
            {                                           
                ApplicationService.NmaaRuntime.MapSensor.put_Enabled(true);
            }
            else
            {
                // Turning location off goes through StopMapSensors, so local sensor data is
                // cleared as well as the sensor disabled.
                this.StopMapSensors();
            }
        }

        private void StopMapSensors()
        {            
            ApplicationService.NmaaRuntime.MapSensor.ClearLocalData();
            ApplicationService.NmaaRuntime.MapSensor.put_Enabled(false);
        }
        
        private void UpdateConnectionType()
        {
            // Offline whenever the app's Online setting is false; otherwise Wi-Fi if there is a
            // Wi-Fi connection, cellular if some other connection is available, and offline if
            // none is.
            var connectionType = this.appSettings.Online ? this.networkInfo.HasWifiConnection() ? Nokia.CALTATO.NetworkType.NETWORK_WIFI : this.networkInfo.IsConnectionAvaliable() ? Nokia.CALTATO.NetworkType.NETWORK_CELLULAR : Nokia.CALTATO.NetworkType.NETWORK_OFFLINE : Nokia.CALTATO.NetworkType.NETWORK_OFFLINE;
            ApplicationService.NmaaRuntime.MapSensor.SetConnectionType(connectionType);
        }


        private void OnNetworkAvailabilityChanged(object sender, System.EventArgs e)
        {
            UpdateConnectionType();
        }

        private void OnAppLocationEnabledChanged(object sender, System.EventArgs e)
        {
            UpdateMapSensorsState();
        }

        private void OnAppOnlineChanged(object sender, System.EventArgs e)
        {
            UpdateConnectionType();
        }


    }
}

/*
 * Feeds battery state from the shared battery status service into a battery icon control while the
 * icon is shown. SlideIn starts monitoring, copies status, charge percent, power source and day
 * mode into the icon, and animates it in. SlideOut and Terminate both stop monitoring, and
 * SlideOut also animates the icon out. IsRunning guards Start, so the battery service is started
 * and handlers are attached once per showing, while Stop always detaches them and stops the
 * service. Change events from the service refresh the matching icon property.
 */
using Drive.Controls.Interfaces;
using Drive.Presenters.Controls.Interfaces;
using Drive.Services.Interfaces;
using System;
using BatteryIconStatusDriveType = Drive.Controls.Interfaces.BatteryIconStatus;

namespace Drive.Presenters.Controls
{
    public class BatteryIconPresenter : IBatteryIconPresenter
    {
        private IBatteryIcon batteryIcon;
        private IBatteryStatusService batteryStatus;
        private IDaylightInfoService daylightInfo;
        private IMapSettingsService mapSettings;

        public bool IsRunning { get; private set; }
        /// <summary>
        /// When set, this overrides the map settings' day mode for the icon. When null, the icon
        /// falls back to mapSettings.DayMode, both on SlideIn and on daylight changes.
        /// </summary>
        public bool? IsDayMode { private get; set; }

        public BatteryIconPresenter(IBatteryIcon control)
        {
            batteryIcon = control;
            batteryStatus = ApplicationContext.Services.BatteryStatus;
            daylightInfo = ApplicationContext.Services.DaylightInfo;
            mapSettings = ApplicationContext.Services.MapSettings;
        }

        public void SlideIn(double duration = 0)
        {
            // Subscribing before reading the current values means a change raised during these
            // reads still reaches the icon.
            Start();
            batteryIcon.IsDayMode = IsDayMode ?? mapSettings.DayMode;
            batteryIcon.PowerSource = batteryStatus.PowerSource;
            batteryIcon.RemainingChargePercent = batteryStatus.RemainingChargePercent;
            batteryIcon.Status = ConvertStatus(batteryStatus.Status);
            batteryIcon.SlideIn(duration);
        }

        public void SlideOut(double duration = 0)
        {
            Stop();
            batteryIcon.SlideOut(duration);
        }

        public void Terminate()
        {
            Stop();
        }

        private void Start()
        {
            // Skips a second start while already running, so repeated SlideIn calls neither
            // restart the service nor subscribe twice.
            if (!IsRunning)
            {
                SubscribeToEvents();
                batteryStatus.Start();
                IsRunning = true;
            }
        }

        /// <summary>
        /// There is no IsRunning check here, so SlideOut and Terminate always detach the handlers
        /// and call Stop on the service.
        /// </summary>
        private void Stop()
        {
            UnSubscribeFromEvents();
            batteryStatus.Stop();
            IsRunning = false;
        }

        private void SubscribeToEvents()
        {
            UnSubscribeFromEvents();
            batteryStatus.BatteryStatusChanged += OnBatteryStatusChanged;
            batteryStatus.RemainingChargePercentChanged += OnRemainingChargePercentChanged;
            batteryStatus.PowerSourceChanged += OnPowerSourceChanged;
            daylightInfo.HasDaylightChanged += OnHasDaylightChanged;
        }

        private void UnSubscribeFromEvents()
        {
            batteryStatus.BatteryStatusChanged -= OnBatteryStatusChanged;
            batteryStatus.RemainingChargePercentChanged -= OnRemainingChargePercentChanged;
            batteryStatus.PowerSourceChanged -= OnPowerSourceChanged;
            daylightInfo.HasDaylightChanged -= OnHasDaylightChanged;
        }

        private BatteryIconStatusDriveType ConvertStatus(Services.Interfaces.BatteryStatus batteryStatus)
        {
            switch (batteryStatus)
            {
                case Services.Interfaces.BatteryStatus.Critical: 
                    return BatteryIconStatusDriveType.Critical;
                case Services.Interfaces.BatteryStatus.Low: 
                    return BatteryIconStatusDriveType.Low;
                case Services.Interfaces.BatteryStatus.Normal: 
                    return BatteryIconStatusDriveType.Normal;
                case Services.Interfaces.BatteryStatus.Plenty: 
                    return BatteryIconStatusDriveType.Plenty;
                // Full and any value not listed above both map to Full.
                case Services.Interfaces.BatteryStatus.Full: 
                default: 
                    return BatteryIconStatusDriveType.Full;
            }
        }

        private void OnBatteryStatusChanged(object sender, EventArgs e)
        {
            batteryIcon.Status = ConvertStatus(batteryStatus.Status);
        }

        private void OnRemainingChargePercentChanged(object sender, object e)
        {
            batteryIcon.RemainingChargePercent = batteryStatus.RemainingChargePercent;
        }

        private void OnPowerSourceChanged(object sender, EventArgs e)
        {
            batteryIcon.PowerSource = batteryStatus.PowerSource;
        }

        /// <summary>
        /// Only the daylight event refreshes day mode here. A change in map settings alone reaches
        /// the icon on the next SlideIn or daylight change.
        /// </summary>
        private void OnHasDaylightChanged(object sender, EventArgs e)
        {
            batteryIcon.IsDayMode = IsDayMode ?? mapSettings.DayMode;
        }
    }
}

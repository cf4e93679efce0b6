/*
 * Wraps the device's default battery and the phone's power source, mapping the charge percentage
 * to five status bands and re-raising change events on the UI thread. Status is computed once in
 * the constructor and afterwards updated only by charge-change notifications, which arrive between
 * Start and Stop.
 */
namespace Drive.Services
{
    using System;
    using Drive.Services.Interfaces;
    using Microsoft.Phone.Info;
    using Windows.Phone.Devices.Power;

    using FrameworkExtensions;
    using System.Runtime.InteropServices.WindowsRuntime;

    public class BatteryStatusService : IBatteryStatusService
    {
        private const int FULL_STATUS_THRESHOLD = 100;
        private const int PLENTY_STATUS_THRESHOLD = 75;
        private const int NORMAL_STATUS_THRESHOLD = 50;
        private const int LOW_STATUS_THRESHOLD = 25;
        private readonly Battery defaultBattery;
        /// <summary>
        /// Tracks whether handlers are attached so unsubscribing is skipped when nothing was
        /// attached.
        /// </summary>
        private bool subscribedToEvents;

        public BatteryStatusService()
        {
            this.defaultBattery = Battery.GetDefault();
            this.Status = this.GetBatteryStatus();
        }

        public BatteryStatus Status { get; private set; }

        public event EventHandler BatteryStatusChanged;

        public event EventHandler<object> RemainingChargePercentChanged;

        public event EventHandler PowerSourceChanged;

        public int RemainingChargePercent
        {
            get { return this.defaultBattery.RemainingChargePercent; }
        }

        public PowerSource PowerSource
        {
            // Read live from DeviceStatus on every access rather than cached.
            get { return DeviceStatus.PowerSource; }
        }

        public void Start()
        {
            this.SubscribeToEvents();
        }

        public void Stop()
        {
            this.UnSubscribeFromEvents();
        }

        private void SubscribeToEvents()
        {
            // Detaching first means calling Start twice does not attach the handlers twice.
            this.UnSubscribeFromEvents();

            this.defaultBattery.RemainingChargePercentChanged += this.OnRemainingChargePercentChanged;
            DeviceStatus.PowerSourceChanged += this.OnPowerSourceChanged;
            this.subscribedToEvents = true;
        }

        private void UnSubscribeFromEvents()
        {
            if (this.subscribedToEvents)
            {
                this.defaultBattery.RemainingChargePercentChanged -= this.OnRemainingChargePercentChanged;
                DeviceStatus.PowerSourceChanged -= this.OnPowerSourceChanged;
                this.subscribedToEvents = false;
            }
        }

        private BatteryStatus GetBatteryStatus()
        {
            BatteryStatus status;

            // Bands: 100 or more is Full, 76 to 99 Plenty, 51 to 75 Normal, 26 to 50 Low, 25 or
            // less Critical; for example 75 gives Normal and 50 gives Low, since the lower
            // comparisons are strict.
            int remainingChargePercent = this.RemainingChargePercent;
            if (remainingChargePercent >= FULL_STATUS_THRESHOLD)
            {
                status = BatteryStatus.Full;
            }
            else if (remainingChargePercent > PLENTY_STATUS_THRESHOLD)
            {
                status = BatteryStatus.Plenty;
            }
            else if (remainingChargePercent > NORMAL_STATUS_THRESHOLD)
            {
                status = BatteryStatus.Normal;
            }
            else if (remainingChargePercent > LOW_STATUS_THRESHOLD)
            {
                status = BatteryStatus.Low;
            }
            else
            {
                status = BatteryStatus.Critical;
            }
            return status;
        }

        private void OnRemainingChargePercentChanged(object sender, object e)
        {
            // The status update and both events run on the UI thread, so subscribers can touch UI
            // directly.
            FwUtils.RunInUiThread(() =>
            {
                var status = this.GetBatteryStatus();
                // BatteryStatusChanged fires only when the charge crosses into another band, while
                // RemainingChargePercentChanged fires on every change and forwards the original
                // event argument.
                if (status != this.Status)
                {
                    this.Status = status;
                    if (this.BatteryStatusChanged != null)
                    {
                        this.BatteryStatusChanged(this, null);
                    }
                }

                if (this.RemainingChargePercentChanged != null)
                {
                    this.RemainingChargePercentChanged(this, e);
                }
            });

        }

        private void OnPowerSourceChanged(object sender, EventArgs e)
        {
            FwUtils.RunInUiThread(() =>
            {
                if (this.PowerSourceChanged != null)
                {
                    this.PowerSourceChanged(this, e);
                }
            });
        }
    }
}

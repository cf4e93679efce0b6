/*
 * Exposes battery level, remaining charge percent and power source, each with its own change
 * event; Start and Stop bracket the period of monitoring.
 */
using Microsoft.Phone.Info;
using System;

namespace Drive.Services.Interfaces
{
    public interface IBatteryStatusService
    {
        event EventHandler BatteryStatusChanged;
        /// <summary>
        /// Unlike the other two events, this one carries an object argument.
        /// </summary>
        event EventHandler<object> RemainingChargePercentChanged;
        event EventHandler PowerSourceChanged;

        BatteryStatus Status { get; }
        int RemainingChargePercent { get; }
        PowerSource PowerSource { get; }

        void Start();
        void Stop();
    }
}

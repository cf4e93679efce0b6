/*
 * Reports daylight as a nullable flag, so the value can be unknown, with a change event; periodic
 * checks run between Start and Stop.
 */
using System;

namespace Drive.Services.Interfaces
{
    public interface IDaylightInfoService
    {
        event EventHandler<EventArgs> HasDaylightChanged;
        bool? UsingDaylight { get; }
        void StartPeriodicDaylightCheck();
        void StopPeriodicDaylightCheck();
    }
}

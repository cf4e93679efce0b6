/*
 * Supplies the current time through an interface, so the clock can be replaced by another
 * implementation.
 */
using System;

namespace Drive.Services.Interfaces
{
    public interface IDateTimeService
    {
        DateTime Now { get; }
    }
}

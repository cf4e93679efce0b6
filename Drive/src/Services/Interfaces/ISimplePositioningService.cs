/*
 * Minimal position source: Start and Stop bound the updates, while PositionChanged and
 * StatusChanged carry the new values that Position and Status also expose.
 */
using Drive.FrameworkExtensions;
using Nokia.CALTATO;
using System;
using System.Device.Location;

namespace Drive.Services.Interfaces
{
    public interface ISimplePositioningService
    {
        event EventHandler<EventArgs<System.Device.Location.GeoCoordinate>> PositionChanged;
        event EventHandler<EventArgs<PositioningStatus>> StatusChanged;

        System.Device.Location.GeoCoordinate Position { get; }

        PositioningStatus Status { get; }

        void Start();

        void Stop();
    }
}

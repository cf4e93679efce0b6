/*
 * Wraps a sensors access object as a simple positioning service. Start turns its positioning on
 * with the Nokia positioning flag off and subscribes to its fixes. Each known fix is converted to
 * a GeoCoordinate, stored in Position and re-raised as PositionChanged on the UI thread. Status is
 * copied from the sensors at construction and again on each "Status" property change, followed by
 * StatusChanged. The status subscription is made in the constructor, so Stop does not end status
 * tracking.
 */
using Drive.FrameworkExtensions;
using Drive.Services.Interfaces;
using Drive.Utils;
using Nokia.CALTATO;
using System;
using System.Device.Location;

namespace Drive.Services
{
    public class SensorsPositioningService : ISimplePositioningService
    {
        ISensorsAccess sensors;

        public event EventHandler<EventArgs<GeoCoordinate>> PositionChanged;

        public event EventHandler<EventArgs<PositioningStatus>> StatusChanged;

        public GeoCoordinate Position { get; private set; }

        public PositioningStatus Status { get; private set; }

        public SensorsPositioningService() : this(ApplicationService.NmaaRuntime.Sensors) { }

        public SensorsPositioningService(ISensorsAccess sensors)
        {
            this.sensors = sensors;
            // Seeded here so Status has a value before any change notification arrives.
            this.Status = sensors.Status;
            sensors.PropertyChanged += OnPropertyChanged;
        }

        public void Start()
        {
            sensors.NokiaPositioningEnabled = false;
            sensors.PositioningEnabled = true;
            sensors.PositionChanged += OnPositionChanged;
        }

        /// <summary>
        /// Undoes Start: no more fixes are taken or passed on.
        /// </summary>
        public void Stop()
        {
            sensors.PositionChanged -= OnPositionChanged;
            sensors.PositioningEnabled = false;
        }

        private void OnPositionChanged(Nokia.CALTATO.SensorsAccess sender, PositionArgs args)
        {
            // Null or unknown fixes are dropped: Position keeps its last value and no event fires.
            if (args.Position != null && !args.Position.IsUnknown)
            {
                this.Position = GeoHelper.NormalizeSpeed(GeoHelper.ToSystemCoordinates(args.Position));
                // Set on the object just stored, so listeners always receive a vertical accuracy
                // of zero.
                Position.VerticalAccuracy = 0.0;
                // The handler is read inside the callback, so subscribers are invoked on the UI
                // thread.
                FwUtils.RunInUiThread(() =>
                {
                    if (PositionChanged != null)
                    {
                        PositionChanged(this, new EventArgs<GeoCoordinate>(Position));
                    }
                });
            }
        }

        private void OnPropertyChanged(string propName)
        {
            // Notifications for any other property name are ignored.
            if (propName == "Status")
            {
                this.Status = sensors.Status;
                FwUtils.RunInUiThread(() =>
                {
                    if (StatusChanged != null)
                    {
                        StatusChanged(this, new EventArgs<PositioningStatus>(Status));
                    }
                });
            }
        }
    }
}

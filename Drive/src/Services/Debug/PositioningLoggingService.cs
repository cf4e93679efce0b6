/*
 * Writes positions from three sources to GPSLogger, each tagged with a fixed label naming its
 * source: the geo watcher service, the sensors position service and a map matcher's Location and
 * InputLocation changes. The constructor takes both positioning services from the application
 * services. Start must be called before anything is logged: it stores the matcher, subscribes all
 * three handlers and starts only the geo watcher. Stop halts the geo watcher alone.
 */
using System;
using System.Device.Location;
using System.Diagnostics;
using Drive.FrameworkExtensions;
using Drive.Services.Interfaces;
using Windows.Foundation;
using Drive.Utils;
using Nokia.CALTATO;

namespace Drive.Services.Debug
{
    public class PositioningLoggingService : IPositioningLoggingService
    {
        ISimplePositioningService geoWatcherService;
        ISimplePositioningService sensorsPositionService;
        IMapMatcherObserver mapMatcher;

        public PositioningLoggingService()
        {
            // We can't use the standard PositioningService here, because in this case we want to initialize
            // the services ourselves. This is the sole reason we're allowed to have these references.
            this.geoWatcherService = ApplicationContext.Services.GeoWatcherPositionService;
            this.sensorsPositionService = ApplicationContext.Services.SensorsPositionService;
        }

        public void Start(IMapMatcherObserver mapMatcher)
        {
            // The matcher is kept because the property handler reads the current Location or
            // InputLocation back from it when notified.
            this.mapMatcher = mapMatcher;
            this.mapMatcher.PropertyChanged += OnMapMatcherPropertyChanged;
            this.sensorsPositionService.PositionChanged += OnSensorsPositionChanged;
            this.geoWatcherService.PositionChanged += OnGeoWatcherPositionChanged;
            // The sensors service is subscribed to but not started here.
            this.geoWatcherService.Start();
        }

        /// <summary>
        /// Stops the watcher that Start started.
        /// </summary>
        public void Stop()
        {
            this.geoWatcherService.Stop();
        }

        void OnMapMatcherPropertyChanged(string propName) 
        {
            // Names are compared as exact strings, and changes to any other property are ignored.
            if (propName == "Location")
            {
                GPSLogger.LogLocation(mapMatcher.Location.ToSystemCoordinates(), "MapMatchedPosition");
            }
            else if (propName == "InputLocation")
            {
                GPSLogger.LogLocation(mapMatcher.InputLocation.ToSystemCoordinates(), "MapMatcherInputPosition");
            }
        }

        void OnSensorsPositionChanged(object sender, EventArgs<GeoCoordinate> e)
        {
            GPSLogger.LogLocation(e.Value, "NMAASensorPosition");
        }

        void OnGeoWatcherPositionChanged(object sender, EventArgs<GeoCoordinate> e)
        {
            GPSLogger.LogLocation(e.Value, "GeoCoordinateWatcher");
        }
    }
}

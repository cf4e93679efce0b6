/*
 * Wraps a LocationContext. MapAreaZoomLevel passes through unchanged, and MapView is converted
 * between the phone's LocationRectangle and the library rectangle by extension methods. The two
 * positions travel as ManagedGeoPosition wrappers, and LocationContext exposes the raw object to
 * assembly code.
 */
using System;
using Nokia.CALTATO;
using Microsoft.Phone.Maps.Controls;

namespace CydeNo.Extensions
{
    public class ManagedLocationContext
    {
        private readonly LocationContext locationContext;
        public ManagedLocationContext()
        {
            locationContext = new LocationContext();
        }

        internal ManagedLocationContext(LocationContext locationContext)
        {
            this.locationContext = locationContext;
        }

        public Double? MapAreaZoomLevel 
        {
            get { return locationContext.MapAreaZoomLevel; }
            set { locationContext.MapAreaZoomLevel = value; }
        }
        public LocationRectangle MapView 
        {
            get { return locationContext.MapView.ToDeviceLocationRectangle(); }
            set { locationContext.MapView = value.ToNmaaGeoRect(); }
        }

        public ManagedGeoPosition SearchPosition 
        {
            // The getter builds a new wrapper on each read. The setter stores value.GeoPosition,
            // so a null value throws NullReferenceException; UserPosition behaves the same way.
            get { return new ManagedGeoPosition(locationContext.SearchPosition); }
            set { locationContext.SearchPosition = value.GeoPosition; }
        }

        public ManagedGeoPosition UserPosition 
        {
            get { return new ManagedGeoPosition(locationContext.UserPosition); }
            set { locationContext.UserPosition = value.GeoPosition; }
            
        }

        internal LocationContext LocationContext
        {
            get { return locationContext; }
        }
    }
}

/*
 * Wraps a native geo position with read-write properties that convert values in both directions as
 * they pass between managed and native code.
 */
using System.Device.Location;
using System.Runtime.InteropServices.WindowsRuntime;
using Nokia.CALTATO;

namespace CydeNo.Extensions
{
    public class ManagedGeoPosition
    {
        readonly GeoPosition geoPosition;

        public ManagedGeoPosition()
        {
            geoPosition = new GeoPosition();
        }

        internal ManagedGeoPosition(GeoPosition geoPosition)
        {
            this.geoPosition = geoPosition;
        }

        public double? AccuracyUncertainty
        {
            get { return geoPosition.AccuracyUncertainty; }
            set { geoPosition.AccuracyUncertainty = value; }
        }

        public ManagedCoordinateGenerator CoordinateGenerator
        {
            get { return (ManagedCoordinateGenerator)geoPosition.CoordinateGenerator; }
            // The enum casts run by numeric value in both directions, so
            // ManagedCoordinateGenerator and the native enum must share their values.
            set { geoPosition.CoordinateGenerator = (CoordinateGenerator)value; }
        }

        public GeoCoordinate GeoCoordinate
        {
            get { return geoPosition.GeoCoordinate.ToDeviceGeoCoordinate(); }
            // Converts the device coordinate to the native type with ToNmaaGeoCoordinate; the
            // getter reverses this with ToDeviceGeoCoordinate.
            set { geoPosition.GeoCoordinate = value.ToNmaaGeoCoordinate(); }
        }

        internal GeoPosition GeoPosition
        {
            get { return geoPosition; }
        }
    }
}

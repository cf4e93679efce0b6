/*
 * Wraps the native context of a discovery result set and converts its address, box and coordinate
 * to managed or device types on each read.
 */
using Microsoft.Phone.Maps.Controls;
using Nokia.CALTATO;
using System.Device.Location;
using System.Runtime.InteropServices.WindowsRuntime;

namespace CydeNo.Extensions
{
    public class ManagedDiscoveryResultContext
    {
        private readonly DiscoveryResultContext context;

        public ManagedDiscoveryResultContext()
            : this(new DiscoveryResultContext())
        {
        }

        internal ManagedDiscoveryResultContext(DiscoveryResultContext context)
        {
            this.context = context;
        }

        public ManagedAddress Address
        {
            // A new ManagedAddress is created around the native address on every read, and writes
            // through its setters go to that native address.
            get { return new ManagedAddress(context.Address); }
        }

        public LocationRectangle BoundingBox
        {
            // Uses the same extension conversion as place results, producing a new rectangle on
            // each access.
            get { return context.BoundingBox.ToDeviceLocationRectangle(); }
        }

        public GeoCoordinate GeoCoordinate
        {
            get { return context.GeoCoordinate.ToDeviceGeoCoordinate(); }
        }

        public bool Moved
        {
            get { return context.Moved; }
        }

        public string Title
        {
            get { return context.Title; }
        }
    }
}

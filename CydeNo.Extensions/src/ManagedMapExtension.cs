using CydeNo.OneWorld;
using Nokia.CALTATO;
using System.Device.Location;
using System.Runtime.InteropServices.WindowsRuntime;

namespace CydeNo.Extensions
{
    /// <summary>
    /// Managed map extension for Windows Phone, exposing the properties available in the native MapExtensionWithGestures class.
    /// </summary>
    public class ManagedMapExtension
    {
        /// <summary>
        /// Taken from the control once, so the wrapper always drives the extension the control had
        /// at construction.
        /// </summary>
        private readonly MapExtensionWithGestures mapExtension;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="mapControl">Maps control instance.</param>
        public ManagedMapExtension(MapControl mapControl)
        {
            // A null control throws here.
            this.mapExtension = mapControl.MapExtension;
        }

        /// <summary>
        /// Gets or sets the MapExtensionWithGestures behavior when the current position is near a guidance maneuver.
        /// Available values are OrienteeringWhileDriving and GestureLockWhileDriving. The default value is OrienteeringWhileDriving.
        /// </summary>
        public ManagedGuidanceUpdateMode GuidanceUpdateMode
        {
            get { return (ManagedGuidanceUpdateMode)mapExtension.GuidanceUpdateMode; }
            set { mapExtension.GuidanceUpdateMode = (GuidanceUpdateMode)value; }
        }

        /// <summary>
        /// Gets or sets the type of view (Aerial, Map or Transit).
        /// </summary>
        public ManagedViewType ViewType
        {
            get { return (ManagedViewType)mapExtension.ViewType; }
            set { mapExtension.ViewType = (ViewType)value; }
        }

        /// <summary>
        /// Cancels any animation that is currently underway.
        /// </summary>
        public void CancelAnimation()
        {
            mapExtension.CancelAnimation();
        }

        /// <summary>
        /// Determines whether a GeoCoordinate instance contains valid latitude and longitude values.
        /// </summary>
        /// <param name="geoPoint">Target GeoCoordinate object to check.</param>
        /// <returns>True if the point coordinates are valid, false otherwise.</returns>
        public bool HasValidGeoCoordinates(GeoCoordinate geoPoint)
        {
            // The platform coordinate is converted to the native type first, so a null point
            // throws.
            return this.mapExtension.HasValidGeoCoordinates(geoPoint.ToNmaaGeoCoordinate());
        }

        /// <summary>
        /// Adds a map route to the map extension.
        /// </summary>
        /// <param name="mapObject">The map route you wish to add.</param>
        public void AddMapObject(ManagedMapRoute mapObject)
        {
            // Only the native route inside the wrapper is added, so removal must pass a wrapper of
            // that same native route.
            mapExtension.AddMapObject(mapObject.MapRoute);
        }

        /// <summary>
        /// Removes a map route from the map extension.
        /// </summary>
        /// <param name="mapObject">The map route you wish to remove.</param> 
        public void RemoveMapObject(ManagedMapRoute mapObject)
        {
            mapExtension.RemoveMapObject(mapObject.MapRoute);
        }
    }
}

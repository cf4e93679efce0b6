using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Windows;
using CydeNo.OneWorld.AugmentedReality.Services;

namespace CydeNo.OneWorld.AugmentedReality.Entities
{
    /// <summary>
    /// Lays the AR items of a context out around the viewer: an item stands at the screen column of
    /// its bearing from the viewer relative to the heading, across the camera's field of view.
    /// </summary>
    internal class ArLayoutControl
    {
        /// <summary>
        /// Half the width, in pixels, of the column an item takes on screen.
        /// </summary>
        private const double ItemHalfWidth = 48;

        private List<IMarker> inSight = new List<IMarker>();

        public delegate void ItemTappedHandler(IMarker item);

        public event ItemTappedHandler ItemTapped;

        public event EventHandler RadarTapped;

        public event EventHandler<InSightMarkersEventArgs> ItemsSceneVisibilityChanged;

        /// <summary>
        /// Whether items fade while the device is rolled between portrait and landscape.
        /// </summary>
        public bool IsRollOpacityHintEnabled { get; set; }

        /// <summary>
        /// True while the items are laid out on the camera view.
        /// </summary>
        public bool IsActive { get; private set; }

        public void Start(ArContext context, Utils.Orientation orientation)
        {
            this.IsActive = true;
            this.Update(context, orientation);
        }

        public void Stop()
        {
            this.IsActive = false;
            this.SetInSight(new List<IMarker>());
        }

        /// <summary>
        /// Lays the items out again from the viewer's location and the map heading; raises
        /// ItemsSceneVisibilityChanged when the items in sight change.
        /// </summary>
        public void Update(ArContext context, Utils.Orientation orientation)
        {
            if (!this.IsActive || context == null || context.Map == null)
            {
                return;
            }

            var found = new List<IMarker>();
            foreach (var marker in context.Items.Keys)
            {
                if (!double.IsNaN(this.ScreenX(context, marker, orientation)))
                {
                    found.Add(marker);
                }
            }

            this.SetInSight(found);
        }

        /// <summary>
        /// The items in sight whose screen column holds the point, nearest to it first.
        /// </summary>
        public IList<IMarker> GetObjectsAt(ArContext context, Point point, Utils.Orientation orientation)
        {
            var hits = new List<KeyValuePair<double, IMarker>>();
            if (this.IsActive && context != null && context.Map != null)
            {
                foreach (var marker in context.Items.Keys)
                {
                    var x = this.ScreenX(context, marker, orientation);
                    if (!double.IsNaN(x) && Math.Abs(x - point.X) <= ItemHalfWidth)
                    {
                        hits.Add(new KeyValuePair<double, IMarker>(Math.Abs(x - point.X), marker));
                    }
                }
            }

            hits.Sort((a, b) => a.Key.CompareTo(b.Key));
            return hits.ConvertAll(h => h.Value);
        }

        public void OnItemTapped(IMarker item)
        {
            var handler = this.ItemTapped;
            if (handler != null)
            {
                handler(item);
            }
        }

        /// <summary>
        /// The screen column of the marker, or NaN when it lies outside the field of view.
        /// </summary>
        private double ScreenX(ArContext context, IMarker marker, Utils.Orientation orientation)
        {
            var viewer = context.Map.LocationSource != null && context.Map.LocationSource.Location != null
                && !context.Map.LocationSource.Location.IsUnknown ? context.Map.LocationSource.Location : context.Map.Center;
            if (marker.Location == null || viewer == null || marker.Location.IsUnknown)
            {
                return double.NaN;
            }

            var portrait = Utils.IsPortraitOrientation(orientation);
            var fov = Camera.FovX(portrait);
            var offset = Utils.ToDegrees(Utils.WrapAngleTo2Pi(Utils.ToRadians(Bearing(viewer, marker.Location) - context.Map.Heading + 180))) - 180;
            if (Math.Abs(offset) > fov / 2)
            {
                return double.NaN;
            }

            var width = portrait ? context.VisibleSize.Width : context.VisibleSize.Height;
            return (width / 2) + (offset / fov * width);
        }

        private static double Bearing(GeoCoordinate from, GeoCoordinate to)
        {
            var lat1 = Utils.ToRadians(from.Latitude);
            var lat2 = Utils.ToRadians(to.Latitude);
            var dLon = Utils.ToRadians(to.Longitude - from.Longitude);
            var y = Math.Sin(dLon) * Math.Cos(lat2);
            var x = (Math.Cos(lat1) * Math.Sin(lat2)) - (Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLon));
            return Utils.ToDegrees(Math.Atan2(y, x));
        }

        private void SetInSight(List<IMarker> found)
        {
            var gone = this.inSight.FindAll(m => !found.Contains(m));
            var added = found.FindAll(m => !this.inSight.Contains(m));
            this.inSight = found;
            var handler = this.ItemsSceneVisibilityChanged;
            if ((gone.Count > 0 || added.Count > 0) && handler != null)
            {
                handler(this, new InSightMarkersEventArgs(found, gone));
            }
        }
    }
}

/*
 * Shared base for shapes drawn on the map. Derived classes supply the library object through
 * MapUserObject, and ZIndex and IsVisible read and write that object directly. The base also holds
 * the caller's point list, compares shapes point by point, converts between the two color types,
 * and raises Tap and IsVisibleChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nokia.CALTATO;

namespace CydeNo.OneWorld
{
    public abstract class PolylineBase : IMapObject, System.IEquatable<IMapObject>, IEquatable<PolylineBase>
    {
        private IList<System.Device.Location.GeoCoordinate> points;
        private EventHandler<MapHandledEventArgs> tap;
        private EventHandler<bool> isVisibleChanged;

        /// <summary>
        /// The explicit accessors store handlers in private delegates, so RaiseTapped and the
        /// IsVisible setter can invoke them.
        /// </summary>
        public event EventHandler<MapHandledEventArgs> Tap
        {
            add { tap += value; }
            remove { tap -= value; }
        }

        public event EventHandler<bool> IsVisibleChanged
        {
            add { isVisibleChanged += value; }
            remove { isVisibleChanged -= value; }
        }

        public int ZIndex
        {
            // Converts between int and uint, so a negative value wraps around: -1 is stored as
            // 4294967295. A stored value above int.MaxValue reads back as negative.
            get { return (int)MapUserObject.ZIndex; }
            set { MapUserObject.ZIndex = (uint)value; }
        }

        public bool IsVisible
        {
            get
            {
                // A shape with no library object reads as hidden.
                return this.MapUserObject != null && this.MapUserObject.Visible;
            }
            set
            {
                // Returns without raising IsVisibleChanged when nothing changes or when there is
                // no library object.
                if (this.MapUserObject == null || this.MapUserObject.Visible == value)
                {
                    return;
                }

                this.MapUserObject.Visible = value;

                if (this.isVisibleChanged != null)
                {
                    isVisibleChanged(this, value);
                }
            }
        }

        public virtual LineAttribute Attribute { get; set; }

        public virtual IList<System.Device.Location.GeoCoordinate> Points
        {
            get
            {
                return this.points;
            }

            set
            {
                // With no library object the assignment is dropped, and Points keeps its earlier
                // value.
                if (this.MapUserObject == null)
                {
                    return;
                }

                this.points = value;
            }
        }

        public bool Equals(PolylineBase other)
        {
            return PolylineBase.Equals(this, other);
        }

        internal static bool Equals(PolylineBase obj1, PolylineBase obj2)
        {
            if (object.ReferenceEquals(obj1, obj2))
            {
                return true;
            }

            // Lists of different length are unequal before any element is read.
            if (obj2.Points.Count != obj1.Points.Count)
            {
                return false;
            }

            // Compares element i with element i using GeoCoordinate.Equals, so order matters: the
            // same points in a different order are unequal.
            if (obj2.Points.Where((t, i) => !t.Equals(obj1.Points[i])).Any())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// WP7 object to NMAA
        /// </summary>
        /// <param name="color"> color to be converted </param>
        /// <returns> Converted nmaa color object</returns>
        internal static Windows.UI.Color ColorConvertFrom(System.Windows.Media.Color color)
        {
            // Copies the alpha, red, green and blue channels one to one, so transparency is kept.
            return Windows.UI.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// NMAA to WP7 object
        /// </summary>
        /// <param name="nmaaColor"> Nokia.NMAA type object to be converted </param>
        /// <returns> Converted wp7 color</returns>
        internal static System.Windows.Media.Color ColorConvertFrom(Windows.UI.Color nmaaColor)
        {
            return System.Windows.Media.Color.FromArgb(nmaaColor.A, nmaaColor.R, nmaaColor.G, nmaaColor.B);
        }

        internal abstract IMapUserObject MapUserObject { get; }

        public abstract bool Equals(IMapObject mapObj);

        internal virtual MapHandledEventArgs RaiseTapped()
        {
            // Copies the delegate first, so a handler removed between the null check and the call
            // cannot leave a null reference.
            var eh = this.tap;

            var e = new MapHandledEventArgs();

            if (eh != null)
            {
                eh(this, e);
            }

            // Returns the arguments even when nobody subscribed, so the caller can read what any
            // handler set.
            return e;
        }
    }
}

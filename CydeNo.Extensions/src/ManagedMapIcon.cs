/*
 * Wraps an IMapIcon and exposes its position, size, anchor, SVG content, visibility and stacking
 * order. Instances come from the static CreateMapIcon overloads, which each call the matching
 * MapIcon factory, or from assembly code through the internal constructor; Icon returns the raw
 * object. Sizes, ids, categories and z-index are int on this side and are cast where they cross to
 * the library, with uint used for the factory arguments and ZIndex.
 */
using Nokia.CALTATO;
using Windows.Foundation;
using System.Device.Location;

namespace CydeNo.Extensions
{
    public class ManagedMapIcon
    {
        private readonly IMapIcon mapIcon;

        internal ManagedMapIcon(IMapIcon mapIcon)
        {
            this.mapIcon = mapIcon;
        }


        public Point AnchorPoint
        {
            get { return mapIcon.AnchorPoint; }
            set { mapIcon.AnchorPoint = value; }
        }


        public Size IconSize
        {
            get { return mapIcon.IconSize; }
            set { mapIcon.IconSize = value; }
        }


        public int Id
        {
            get { return (int)mapIcon.Id; }
        }
        
        public GeoCoordinate Location
        {
            get { return mapIcon.Location.ToDeviceGeoCoordinate();; }
            set { mapIcon.Location = value.ToNmaaGeoCoordinate(); }
        }

        public ManagedMapObjectType MapObjectType
        {
            get { return (ManagedMapObjectType)mapIcon.MapObjectType; }
        }


        public string Svg
        {
            get { return mapIcon.Svg; }
            set { mapIcon.Svg = value; }
        }

        public bool Visible
        {
            get { return mapIcon.Visible; }
            set { mapIcon.Visible = value; }
        }


        public int ZIndex
        {
            get { return (int)mapIcon.ZIndex; }
            // Negative values wrap under the default unchecked cast to uint; for example, -1
            // becomes 4294967295.
            set { mapIcon.ZIndex = (uint)value; }
        }

        internal IMapIcon Icon
        {
            get { return mapIcon; }
        }

        public static ManagedMapIcon CreateMapIcon()
        {
            return new ManagedMapIcon( MapIcon.CreateMapIcon() );
        }
        public static ManagedMapIcon CreateMapIcon(byte[] data)
        {
            return new ManagedMapIcon( MapIcon.CreateMapIcon(data) );
        }
        /// <summary>
        /// Takes the raw IIcon, so assembly code holding a ManagedIcon can pass its Icon property.
        /// </summary>
        public static ManagedMapIcon CreateMapIcon(IIcon icon)
        {
            return new ManagedMapIcon( MapIcon.CreateMapIcon(icon) );
        }
        public static ManagedMapIcon CreateMapIcon(string svgString)
        {
            return new ManagedMapIcon( MapIcon.CreateMapIcon(svgString) );
        }
        /// <summary>
        /// The category is cast to uint, so a negative category wraps to a large value.
        /// </summary>
        public static ManagedMapIcon CreateMapIcon(int category)
        {
            return new ManagedMapIcon( MapIcon.CreateMapIcon((uint)category));
        }
        /// <summary>
        /// Both buffer dimensions are cast to uint before the call, so negative values wrap.
        /// </summary>
        public static ManagedMapIcon CreateMapIcon(int bufferWidth, int bufferHeight, byte[] data)
        {
            return new ManagedMapIcon( MapIcon.CreateMapIcon((uint)bufferWidth, (uint)bufferHeight, data) );
        }

        public void SetData(byte[] data)
        {
            mapIcon.SetData(data);
        }
    }
}

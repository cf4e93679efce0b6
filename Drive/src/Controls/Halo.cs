/*
 * Produces a map icon whose picture is an SVG template loaded once from an app resource, with
 * placeholder tokens filled in with size, radius, pitch and scale values. Setting Radius, a
 * dependency property that can be animated, calls UpdateHalo through OnRadiusChanged, and
 * UpdateHalo rebuilds the SVG at a scale proportional to the radius. MapPitch sets the pitch value
 * that the next rebuild uses. The icon starts hidden, drawn at scale zero.
 */
using Drive.FrameworkExtensions;
using CydeNo.OneWorld;
using Nokia.CALTATO;
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Globalization;

namespace Drive.Controls
{
    public class Halo : DependencyObject
    {
        #region HaloProperties

        const double PITCH_3D = 70;
        const string HALO_SCALE = "scale({0})";
        const string HALO_SCALE_REPLACEABLE = "HALO_SCALE";
        const string HALO_SIZE_REPLACEABLE = "HALO_SIZE";
        const string HALO_PITCH_REPLACEABLE = "HALO_PITCH";
        const string HALO_RADIUS_REPLACEABLE = "HALO_RADIUS";

        private double pitch;
        private double mapPitch;

        private IMapIcon mapIcon;
        private StringBuilder svgSrcBuilder;

        private Windows.Foundation.Size mapIconSize;
        private double maxRadius;

        /// <summary>
        /// UpdateHalo and Reset both use this fixed culture, so the numbers written into the SVG
        /// don't follow the device's current culture.
        /// </summary>
        private CultureInfo defaultCulture = new CultureInfo("en-GB");

        public event EventHandler MaxScaleReached;

        public static readonly DependencyProperty RadiusProperty = DependencyProperty.Register("Radius", typeof(double), typeof(Halo),
            new PropertyMetadata(0.0, new PropertyChangedCallback(OnRadiusChanged)));
        public double Radius
        {
            get { return (double)GetValue(RadiusProperty); }
            set { SetValue(RadiusProperty, value); }
        }

        /// <summary>
        /// Max Size - the only size for Halo Icon
        /// </summary>
        public double MaxSize { get; private set; }

        /// <summary>
        /// Z-Index of IMapIcon
        /// </summary>
        public uint ZIndex
        {
            get
            {
                return mapIcon.ZIndex;   
            }
            set
            {
                mapIcon.ZIndex = value;
            }
        }

        /// <summary>
        /// Map Icon
        /// </summary>
        public IMapIcon Icon
        {
            get
            {
                return mapIcon;
            }            
        }

        /// <summary>
        /// Map Pitch 
        /// </summary>
        public double MapPitch
        {
            get
            {
                return mapPitch;
            }
            set
            {
                mapPitch = (value != 100.0) ? value : 100.0;
                // Pitch is a percentage of maxRadius: with MaxSize 60, maxRadius is 30, so
                // MapPitch 50 gives pitch 15. The SVG keeps the old pitch until UpdateHalo or
                // Reset runs again.
                pitch = MapPitch / 100.0 * maxRadius;
            }
        }

        #endregion

        #region Halo handling

        /// <summary>
        /// Constructor
        /// </summary>
        public Halo()
        {
            double imgSize = AppResources.Get<double>("UI_Halo_Size");
            // The resource size is scaled to the screen and rounded, for example 40 at a 1.5
            // factor gives 60 pixels.
            imgSize = Math.Round(imgSize * ScreenResolutionHelper.ScaleFactor);
            mapIconSize = new Windows.Foundation.Size(imgSize, imgSize);
            // mapIconSize is set, so MaxSize = imgSize
            MaxSize = mapIconSize.Width;
            // Radius is half of the width 
            maxRadius = MaxSize / 2.0;
            mapIcon = MapIcon.CreateMapIcon();
            mapIcon.IconSize = mapIconSize;
            // The anchor is the icon's centre, so the halo is centred on its map coordinate.
            mapIcon.AnchorPoint = new Windows.Foundation.Point(mapIconSize.Width / 2,mapIconSize.Height / 2);
            mapIcon.ZIndex = (uint)AppResources.Get<int>("UI_ZIndex_PositionIcon");
            string svgPath = AppResources.Get<string>("UI_Halo_Path");
            // The template must be loaded before Reset, which copies svgSrcBuilder.
            svgSrcBuilder = LoadSvg(svgPath);
            Reset();
            mapIcon.Visible = false;
        }

        private static void OnRadiusChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            Halo m = sender as Halo;
            if (m != null)
            {
                m.UpdateHalo((double)args.NewValue);
            }
        }

        public void UpdateHalo(double radius)
        {
            // The two factors of 100 cancel, so ratio is radius / MaxSize: with MaxSize 60, radius
            // 30 gives scale 0.5 and radius 60 gives 1.0.
            double ratio = radius * 100.0 / (double)MaxSize / 100.0;
            
            // Each call works on a copy, which keeps the placeholder tokens in svgSrcBuilder for
            // later calls.
            StringBuilder src = new StringBuilder(svgSrcBuilder.ToString());
            src.Replace(HALO_SIZE_REPLACEABLE, MaxSize.ToString(defaultCulture));
            src.Replace(HALO_RADIUS_REPLACEABLE, maxRadius.ToString(defaultCulture));
            src.Replace(HALO_PITCH_REPLACEABLE, pitch.ToString(defaultCulture));
            // en-GB formatting guarantees a '.' decimal separator in the SVG for every value.
            src.Replace(HALO_SCALE_REPLACEABLE, String.Format(defaultCulture, HALO_SCALE, ratio));

            mapIcon.Svg = src.ToString();

            // The comparison is exact, so the event fires only when the radius equals MaxSize. The
            // icon, not the Halo, is passed as sender.
            if (MaxScaleReached != null && ratio == 1.0)
            {
                MaxScaleReached(mapIcon, new EventArgs());
            }
        }

        public void Reset()
        {
            StringBuilder src = new StringBuilder(svgSrcBuilder.ToString());
            src.Replace(HALO_SIZE_REPLACEABLE, MaxSize.ToString(defaultCulture));
            src.Replace(HALO_RADIUS_REPLACEABLE, maxRadius.ToString(defaultCulture));
            src.Replace(HALO_PITCH_REPLACEABLE, pitch.ToString(defaultCulture));
            // Scale zero draws nothing visible while the template still gets its size, radius and
            // pitch values.
            src.Replace(HALO_SCALE_REPLACEABLE, String.Format(HALO_SCALE, 0));
 
            mapIcon.Svg = src.ToString();
        }

        #endregion

        #region Load & Modify SVG
        private StringBuilder LoadSvg(string path)
        {
            // The path is resolved as a relative URI against the application's packaged resources.
            var sri = Application.GetResourceStream(new Uri(path, UriKind.Relative));
            var stream = sri.Stream;

            var r = new StreamReader(stream);
            string svgSrc = r.ReadToEnd();

            return new StringBuilder(svgSrc);
        }
        #endregion
    }
}

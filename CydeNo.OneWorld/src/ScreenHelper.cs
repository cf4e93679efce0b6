using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Contains common screen related settings for use with maps.
    /// </summary>
    [Obsolete("Will be removed in the next version of SDK. Use a RasterImage instead")]
    public class ScreenHelper
    {
        /// <summary>
        /// ScaleFactor values for the WVGA and WXGA baselines; their ratio 100/160 matches the
        /// WxgaToWvga factor.
        /// </summary>
        public const double WvgaScale = 100.0;
        public const double WxgaScale = 160.0;

        private const int WvgaWidth = 480;
        private const int WxgaWidth = 768;
        /// <summary>
        /// Height in WVGA units taken off the screen before the ratio is computed. It is scaled to
        /// physical pixels by CurrentToWvgaScale.
        /// </summary>
        private const double ScreenOffsetHeight = 70.0;

        public const string Lrm = "\x200E"; // Left-to-right mark
        public const string Lre = "\x202A"; // Left-to-right embedding

        #region statics

        /// <summary>
        /// Initializes static members of the <see cref="ScreenHelper"/> class.
        /// </summary>
        static ScreenHelper()
        {
            object _physicalScreenResolution;
            // Prefers the reported physical resolution. If that is missing, the resolution is
            // estimated from the content scale factor.
            if (DeviceExtendedProperties.TryGetValue("PhysicalScreenResolution", out _physicalScreenResolution)) 
            {
                var physicalScreenResolution = (Size)_physicalScreenResolution;
                PhysicalWidth = (int)physicalScreenResolution.Width;
                PhysicalHeight = (int)physicalScreenResolution.Height;
                // For example, a physical width of 768 gives 768 / 480 = 1.6, 768 / 768 = 1.0 and
                // ScaleFactor 160. A width of 720 gives 1.5 and ScaleFactor 150.
                CurrentToWvgaScale = PhysicalWidth / (float)WvgaWidth;
                CurrentToWxgaScale = PhysicalWidth / (float)WxgaWidth;
                ScaleFactor = CurrentToWvgaScale * WvgaScale;
            }
            else
            {
                // Needs Application.Current and its host content to exist when the type is first
                // used.
                ScaleFactor = Application.Current.Host.Content.ScaleFactor;
                CurrentToWvgaScale = ScaleFactor / WvgaScale;
                CurrentToWxgaScale = ScaleFactor / WxgaScale;
                // For example, a ScaleFactor of 160 gives a scale of 1.6, so a content width of
                // 480 becomes 768 physical pixels.
                PhysicalWidth = (int)Math.Round(Application.Current.Host.Content.ActualWidth * CurrentToWvgaScale);
                PhysicalHeight = (int)Math.Round(Application.Current.Host.Content.ActualHeight * CurrentToWvgaScale);
            }            

            // Floors to two decimals. For 768x1280: (1280 - 70 * 1.6) * 100 / 768 = 152.08,
            // floored to 152, which gives 1.52.
            ScreenRatio = Math.Floor((PhysicalHeight - ScreenOffsetHeight * CurrentToWvgaScale) * WvgaScale / PhysicalWidth) / WvgaScale;
        }

        /// <summary>
        /// Gets the current content scale factor.
        /// </summary>
        public static double ScaleFactor
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the width of the physical screen in pixels.
        /// </summary>
        public static int PhysicalWidth
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the height of the physical screen in pixels.
        /// </summary>
        public static int PhysicalHeight
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the screen ratio specific for each mobile device between height and width.
        /// </summary>
        public static double ScreenRatio
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the current orientation of the screen.
        /// </summary>
        public static PageOrientation ScreenOrientation
        {
            get
            {
                if (Application.Current.RootVisual != null)
                {
                    // Throws InvalidCastException if the root visual is not a
                    // PhoneApplicationFrame.
                    return ((PhoneApplicationFrame)Application.Current.RootVisual).Orientation;
                }

                // Returned before a root visual exists, so IsLandscape is false and IsPortrait is
                // true at that point.
                return PageOrientation.None;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the screen orientation is landscape.
        /// </summary>
        public static bool IsLandscape
        {
            get
            {
                // Bit test, so both LandscapeLeft and LandscapeRight count as landscape.
                return ((int)ScreenOrientation & (int)PageOrientation.Landscape) == (int)PageOrientation.Landscape;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the screen orientation is portrait.
        /// </summary>
        public static bool IsPortrait
        {
            get
            {
                // Also true for PageOrientation.None.
                return !IsLandscape;
            }
        }

        /// <summary>
        /// Gets the Page/control Flow direction from the FlowDirection attached property. This is to be used as fallback only for the OS which do not support controls 
        /// that are capable of supporting the right to left flow directions in their controls like PanoramaItem.
        /// </summary>
        public static FlowDirection FlowDirection
        {
            get { return FlowDirectionProperties.FlowDirection; }
        }

        /// <summary>
        /// Gets a scaling factor that is able to convert from current resolution to WVGA resolution.
        /// </summary>
        public static double CurrentToWvgaScale
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a scaling factor that is able to convert from current resolution to WXGA resolution.
        /// </summary>
        public static double CurrentToWxgaScale
        {
            get;
            private set;
        }

        /// <summary>
        /// Retrieve the physical screen size.
        /// </summary>
        public static Size PhysicalScreenSize
        {
            get { return new Size(PhysicalWidth, PhysicalHeight); }
        }

        #endregion statics

        /// <summary>
        /// Converts WVGA size to the native device size.
        /// </summary>
        /// <param name="wvgaSize">Size in 480x800 resolution.</param>
        /// <returns>Size in the native resolution.</returns>
        public static Size ToNativeSize(Size wvgaSize)
        {
            // Size.Empty is returned unchanged so the empty marker is not scaled into some other
            // size.
            if (wvgaSize == Size.Empty)
            {
                return wvgaSize;
            }

            return new Size
            {
                Width = ScreenHelper.CurrentToWvgaScale * wvgaSize.Width,
                Height = ScreenHelper.CurrentToWvgaScale * wvgaSize.Height
            };
        }

        public static Size WxgaToWvga(Size size)
        {
            return new Size
            {
                Width = size.Width * 0.625,
                Height = size.Height * 0.625
            };
        }
    }
}

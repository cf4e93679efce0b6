#region Using directives

using System;
using System.Windows;
using Microsoft.Phone.Controls;
using CydeNo.OneWorld;

#endregion

namespace Drive.FrameworkExtensions
{
    /// <summary>
    /// Provides eseful values for the most used screen resolutions,
    /// and the running screen resolution.
    /// </summary>
    public static class ScreenResolutionHelper
    {
        /// <summary>
        /// Get scale factor of the current screen resoultion.
        /// </summary>
        public static double ScaleFactor
        {
            // ScreenHelper reports the scale as a percentage, so for example 150 becomes 1.5.
            get { return ScreenHelper.ScaleFactor / 100d; }
        }

        /// <summary>
        /// Get physical width of the current screen resolution.
        /// </summary>
        public static int PhysicalWidth
        {
            get { return ScreenHelper.PhysicalWidth; }
        }

        /// <summary>
        /// Get physical height of the current screen resolution.
        /// </summary>
        public static int PhysicalHeight
        {
            get { return ScreenHelper.PhysicalHeight; }
        }

        /// <summary>
        /// Returns true if the screen resolution is WVGA (ie. 480 x 800)
        /// </summary>
        public static bool IsWvga
        {
            get
            {
                // WVGA needs an 800-pixel content height and a scale no greater than 1.01; the
                // check is one-sided, so any smaller scale also passes.
                return Application.Current.Host.Content.ActualHeight == 800 && 
                       (ScaleFactor - 1 < 0.01); // 0.01 is a small number to account for floating point errors
            }
        }

        /// <summary>
        /// Returns true if the screen resolution is WXGA (ie. 768 x 1280)
        /// </summary>
        public static bool IsWxga
        {
            get { return IsWithinScaleFactor(ScaleFactor, 1.6); }
        }

        /// <summary>
        /// Returns true if the screen resolution is 720p (ie. 720 x 1280)
        /// </summary>
        public static bool Is720p
        {
            get { return IsWithinScaleFactor(ScaleFactor, 1.5); }
        }

        /// <summary>
        /// Returns true if the screen resolution is 1080p (ie. 1080 x 1920)
        /// </summary>
        public static bool Is1080p
        {
            get { return IsWithinScaleFactor(ScaleFactor, 2.25); }
        }

        /// <summary>
        /// Returns true if the phone is Chakra
        /// </summary>
        public static bool IsChakra
        {
            // QHD at a physical width of 540 is counted as Chakra; other QHD widths are not.
            get { return IsQHD && PhysicalWidth == CHAKRA_WIDTH; }
        }

        /// <summary>
        /// Returns true if the phone is QHD
        /// </summary>
        public static bool IsQHD
        {
            get { return IsWithinScaleFactor(ScaleFactor, 1.125); }
        }

        /// <summary>
        /// Returns true if the phone is WQHD
        /// </summary>
        public static bool IsWQHD
        {
            get { return IsWithinScaleFactor(ScaleFactor, 3); }
        }

        /// <summary>
        /// Get current resolution of the running device.
        /// </summary>
        public static ScreenResolution CurrentResolution
        {
            get
            {
                // The order of the checks matters: Chakra has to be tested before QHD because
                // every Chakra screen also matches QHD.
                if (IsWvga) {
                    return ScreenResolution.WVGA;
                } else if (IsWxga) {
                    return ScreenResolution.WXGA;
                } else if (Is720p) {
                    return ScreenResolution.HD720p;
                } else if (Is1080p) {
                    return ScreenResolution.HD1080p;
                } else if (IsChakra) {
                    return ScreenResolution.CHAKRA;
                } else if (IsQHD) {
                    return ScreenResolution.QHD;
                } else if (IsWQHD) {
                    // A WQHD scale factor of 3 is reported as HD1080p.
                    return ScreenResolution.HD1080p;
                } else {
                    // A scale factor that matches none of the checks throws, so callers must
                    // expect an exception on unlisted screens.
                    throw new InvalidOperationException("Unknown resolution");
                }
            }
        }

        /// <summary>
        /// Get virtual size as [width X height] of a phone scren according
        /// to given orientation.
        /// The values of tahe virtual size are not reached as physical pixels of the screen.  
        /// </summary>
        /// <param name="isLandscape">Boolean value that indicating landscape or portrait orientation. 
        ///                           True is for landscape othervise portrait orientation.</param>
        /// <returns>[width X height] Size of the virtual page size.</returns>
        public static Size GetVirtualPageSize(bool isLandscape)
        {
            // Physical pixels divided by the scale factor, rounded to whole units; for example
            // 1280 / 1.6 gives 800.
            double height = Math.Round(ScreenResolutionHelper.PhysicalHeight / ScreenResolutionHelper.ScaleFactor, 0);
            double width = Math.Round(ScreenResolutionHelper.PhysicalWidth / ScreenResolutionHelper.ScaleFactor, 0);

            return new Size
            {
                Width = isLandscape ? height : width,
                Height = isLandscape ? width : height
            };
        }

        /// <summary>
        /// Get virtual size as [width X height] of a phone scren according
        /// to given orientation. 
        /// The values of tahe virtual size are not reached as physical pixels of the screen.  
        /// </summary>
        /// <param name="orientation">PageOrientation of the phone screen to be used as base screen
        ///                           for Virtual size calculation.</param>
        /// <returns>[width X height] Size of the virtual page size.</returns>
        public static Size GetVirtualPageSize(PageOrientation orientation)
        {
            bool isLandscape = FwUtils.IsLandscape(orientation);
            return ScreenResolutionHelper.GetVirtualPageSize(isLandscape);
        }

        #region private methods

        /// <summary>
        /// Checks if current scale factor is with in a given accuracy
        /// with another scale factor.
        /// </summary>
        /// <param name="currentScaleFactor">Scale factor to be used for checking.</param>
        /// <param name="scaleFactor">Scale factor that can be used to compare with currentScaleFactor.</param>
        /// <returns>True if currentScaleFactor value is near to value of scaleFactor.</returns>
        private static bool IsWithinScaleFactor(double currentScaleFactor, double scaleFactor)
        {
            const double EPSILON = 0.01; // 0.01 is a small number to account for floating point errors
            // Scale factors match when they are within 0.01 of each other, so for example 1.505
            // counts as 1.5.
            return (Math.Abs(currentScaleFactor - scaleFactor) < EPSILON);
        }
        #endregion

        #region private -constaants
        // physical width of Chakra
        private const double CHAKRA_WIDTH = 540;
        #endregion
    }

}

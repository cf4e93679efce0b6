using System.Windows.Media;

namespace Drive.FrameworkExtensions
{
    /// <summary>
    /// Colours as the SVG icons write them.
    /// </summary>
    public static class ColorExtensions
    {
        /// <summary>
        /// The colour as "#RRGGBB" (alpha left out).
        /// </summary>
        public static string GetRGBString(this Color color)
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }

        public static string GetRGBString(this SolidColorBrush brush)
        {
            return brush.Color.GetRGBString();
        }
    }
}

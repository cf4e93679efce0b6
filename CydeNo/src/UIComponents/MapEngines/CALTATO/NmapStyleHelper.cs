using System.Windows.Media;

namespace CydeNo.UIComponents.MapEngines.CALTATO
{
    /// <summary>
    /// Style defaults of the map engine that the app's theme sets.
    /// </summary>
    internal static class NmapStyleHelper
    {
        /// <summary>
        /// The theme colour the map draws its own elements in.
        /// </summary>
        public static Color DefaultMapThemeColor { get; set; }
    }
}

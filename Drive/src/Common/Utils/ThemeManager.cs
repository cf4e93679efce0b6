using System.Windows;
using System.Windows.Media;

namespace Drive.Common.Utils
{
    /// <summary>
    /// Forces the dark theme's colours into the app resources, whatever the phone's theme.
    /// </summary>
    public static class ThemeManager
    {
        public static void ToDarkTheme()
        {
            SetColor("PhoneBackground", Colors.Black);
            SetColor("PhoneForeground", Colors.White);
            SetColor("PhoneChrome", Color.FromArgb(0xFF, 0x1F, 0x1F, 0x1F));
        }

        /// <summary>
        /// Sets the "...Color" resource and recolours the "...Brush" resource in place, so
        /// elements already bound to the brush follow.
        /// </summary>
        private static void SetColor(string name, Color color)
        {
            var resources = Application.Current.Resources;
            resources[name + "Color"] = color;
            var brush = resources[name + "Brush"] as SolidColorBrush;
            if (brush != null)
                brush.Color = color;
        }
    }
}

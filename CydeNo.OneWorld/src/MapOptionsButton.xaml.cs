/*
 * Gives a map options button a theme-dependent look. The constructor applies the
 * SettingsButtonStyle from the control's own resources. The bound brush and opacity getters choose
 * dark or light values from the application's dark-theme opacity resource, and each brush getter
 * builds a new brush on every read.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace CydeNo.OneWorld
{
    internal partial class MapOptionsButton : Button
    {
        public MapOptionsButton()
        {
            this.InitializeComponent();
            this.Style = this.Resources["SettingsButtonStyle"] as Style;
        }

        public SolidColorBrush BackgroundColor { get { return new SolidColorBrush(IsDarkTheme ? Colors.Black : Colors.White); } }
        public double BackgroundOpacity { get { return IsDarkTheme ? 0.6000059843063354 : 0.7000059843063354; } }
        public SolidColorBrush BorderColor { get { return new SolidColorBrush(IsDarkTheme ? Colors.White : Colors.Black); } }
        public double BorderOpacity { get { return 0.19999699294567108; } }
        public SolidColorBrush FillColor { get { return new SolidColorBrush(IsDarkTheme ? Colors.White : Color.FromArgb(255, 31, 31, 31)); } }

        private static bool IsDarkTheme { get { return ((double)Application.Current.Resources["PhoneDarkThemeOpacity"]).Equals(1); } }
    }
}

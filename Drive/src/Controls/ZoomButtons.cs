using System.Windows;
using System.Windows.Controls;
using Drive.Controls.Interfaces;

namespace Drive.Controls
{
    /// <summary>
    /// The map's zoom buttons: the upper half zooms in, the lower half zooms out (see ZoomButtonsPresenter).
    /// </summary>
    public class ZoomButtons : UserControl, IZoomButtons
    {
        public static readonly DependencyProperty IsDayModeProperty =
            DependencyProperty.Register("IsDayMode", typeof(bool), typeof(ZoomButtons), new PropertyMetadata(true));

        public bool IsDayMode
        {
            get { return (bool)GetValue(IsDayModeProperty); }
            set { SetValue(IsDayModeProperty, value); }
        }
    }
}

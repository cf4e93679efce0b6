using System;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;

namespace Drive.Controls.Interfaces
{
    /// <summary>
    /// Interface for PanoramaDrawerItem
    /// </summary>
    public interface IPanoramaDrawerItem
    {
        /// <summary>
        /// Tap
        /// </summary>
        event EventHandler<GestureEventArgs> Tap;

        /// <summary>
        /// Translate transform.
        /// </summary>
        TranslateTransform Translate { get; }

        /// <summary>
        /// ScrollViewer.
        /// </summary>
        ScrollViewer ScrollViewer { get; }

        /// <summary>
        /// DataContext.
        /// </summary>
        object DataContext { get; set; }

        /// <summary>
        /// Width
        /// </summary>
        double Width { get; set; }

        /// <summary>
        /// Item template.
        /// </summary>
        ControlTemplate ItemTemplate { set; }
    }
}

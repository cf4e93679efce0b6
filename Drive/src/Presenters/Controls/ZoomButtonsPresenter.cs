using System;
using System.Windows.Input;
using Drive.Controls.Interfaces;

namespace Drive.Presenters.Controls
{
    /// <summary>
    /// Turns a touch on the zoom buttons into zoom in (upper half) or zoom out (lower half).
    /// </summary>
    public class ZoomButtonsPresenter
    {
        private readonly IZoomButtons zoomButtons;

        public event EventHandler ZoomIn;
        public event EventHandler ZoomOut;

        public ZoomButtonsPresenter(IZoomButtons control)
        {
            zoomButtons = control;
            zoomButtons.ManipulationStarted += OnManipulationStarted;
        }

        public bool IsDayMode
        {
            set { zoomButtons.IsDayMode = value; }
        }

        private void OnManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            var handler = e.ManipulationOrigin.Y < zoomButtons.ActualHeight / 2 ? ZoomIn : ZoomOut;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}

/*
 * Internal map tracking contract. Initialize takes the IRichMapPresenter to work with, and the
 * other calls set a tracking mode, switch auto zoom, cancel a move or terminate.
 */
using Drive.Entities;
using Drive.Services.MessageBus;
using Nokia.CALTATO;

namespace Drive.Presenters.Controls.Interfaces
{
    /// <summary>
    /// MapTrackerPresenter interface
    /// </summary>
    interface IMapTrackerPresenter
    {
        bool AutoZoomOn { set; }

        void Initialize(IRichMapPresenter mapPresenter);

        /// <summary>
        /// useAnimation defaults to true when omitted.
        /// </summary>
        void SetTrackingMode(MapTrackingMode mode, bool useAnimation = true);

        void CancelCurrentMove();

        void Terminate();
    }
}

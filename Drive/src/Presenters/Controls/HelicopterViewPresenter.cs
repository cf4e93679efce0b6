using System.Windows;
using System.Windows.Controls;
using Nokia.CALTATO;
using Drive.Presenters.Controls.Interfaces;
using Drive.Services.Interfaces;
using Drive.Utils;
using Drive.Controls;
using Drive.Entities;
using Drive.Pages.Interfaces;

namespace Drive.Presenters.Controls
{
    /// <summary>
    /// Overview mode: zooms out to level 13 around the current centre with traffic shown, and turns
    /// traffic overview off again in Terminate.
    /// </summary>
    public class HelicopterViewPresenter : IHelicopterViewPresenter
    {
        private const double HELICOPTER_VIEW_ZOOM_LEVEL = 13;

        private readonly IRichMapPresenter mapPresenter;

        public HelicopterViewPresenter(IRichMapPresenter mapPresenter, INavigationPage navigationPage, TrafficRequestState trafficState)
        {
            this.mapPresenter = mapPresenter;

            // The zero is the heading, so the view turns north-up over the same spot; the pitch
            // derived for this zoom level is flat.
            mapPresenter.MoveTo(mapPresenter.Center, HELICOPTER_VIEW_ZOOM_LEVEL, 0, Animation.lerp);

            mapPresenter.SetTrafficHelicopterView(true, trafficState);
        }

        public void Terminate(bool forcedOnline)
        {
            mapPresenter.SetTrafficHelicopterView(false, TrafficRequestState.DONE);
        }
    }
}

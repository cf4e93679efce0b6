/*
 * Maneuver panel contract: start, stop, refresh the shown values and slide out over a duration.
 */
namespace Drive.Presenters.Controls.Interfaces
{
    public interface IManeuverPanelPresenter
    {
        void Stop();
        void Start();
        void RefreshManeuverPanelValues();
        void SlideOut(double duration);
    }
}

/*
 * Battery icon contract: slide calls whose duration defaults to 0.0, a write-only nullable
 * day-mode flag, IsRunning and Terminate.
 */
namespace Drive.Presenters.Controls.Interfaces
{
    public interface IBatteryIconPresenter
    {
        bool IsRunning { get; }

        bool? IsDayMode { set; }

        void SlideIn(double duration = 0.0);

        void SlideOut(double duration = 0.0);

        void Terminate();
    }
}

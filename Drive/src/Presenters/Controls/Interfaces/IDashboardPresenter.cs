/*
 * Dashboard contract with a Start, Pause, Resume and Terminate lifecycle and an Update call. It
 * also has a write-only guidance flag and three tap events for speed, distance and time settings.
 */
using System;
using System.Windows.Input;
using Drive.Services.MessageBus;

namespace Drive.Presenters.Controls.Interfaces
{
    /// <summary>
    /// No explicit values: SpeedLimitEnabled is 0 through NorthUp2D at 9.
    /// </summary>
    public enum DashboardMeasureTypes { SpeedLimitEnabled, SpeedLimitDisabled, SpeedLimitEnabledNoAudio, DistanceToDestination, ElapsedDistance, TimeToDestination, TimeOfArrival, TrackUp3D, TrackUp2D, NorthUp2D}

    public interface IDashboardPresenter
    {
        event EventHandler<GestureEventArgs> OpenSpeedSettings;
        event EventHandler<GestureEventArgs> OpenDistanceSettings;
        event EventHandler<GestureEventArgs> OpenTimeSettings;

        bool IsGuidanceMode { set; }

        void Update();
        void Start();
        void Resume();
        void Pause();
        void Terminate();
    }
}

using Drive.Presenters.Controls.Interfaces;
using System;

namespace Drive.Services.Interfaces
{
    /// <summary>
    /// GuidanceSettingsChanged is raised after a setting is assigned, so consumers can reload their
    /// values.
    /// </summary>
    public interface IGuidanceSettingsService
    {
        event EventHandler GuidanceSettingsChanged;

        DashboardMeasureTypes DistanceDashboardMeasure { get; set; }

        DashboardMeasureTypes TimeDashboardMeasure { get; set; }

        //audio volume alert levels
        int NavigationVoice { get; set; }

        // settings for speed control
        bool SpeedWarnerAudioEnabled { get; set; }

        bool SpeedWarnerEnabled { get; set; }

        // offset in percentage, when the overspeeding should be acknowledged on higher speed
        double SpeedWarnerHighSpeedOffset { get; set; }


        // offset in percentage, when the overspeeding should be acknowledged on lower speed
        double SpeedWarnerLowSpeedOffset { get; set; }

        bool NeedsWorkaroundVoiceUpdate { get; set; }
        
        bool WorkaroundVoiceUpdateInProgress { get; set; }

        bool NorthUpTracking { get; set; }

        /// <summary>
        /// Chooses between the low-speed and high-speed offsets according to the speed passed in.
        /// </summary>
        double GetSpeedWarnerOffsetForSpeed(double currentSpeed);
    }
}

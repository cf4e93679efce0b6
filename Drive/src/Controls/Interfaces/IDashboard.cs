using System;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using Drive.Entities;
using Drive.Services.Interfaces;

namespace Drive.Controls.Interfaces
{
    /// <summary>
    /// Implements IDashboard for advanved land/portrait dashboards.
    /// </summary>
    public interface IDashboard
    {
        /// <summary>
        /// Gets or sets the current page orientation.
        /// </summary>
        PageOrientation Orientation { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if the speed units are US units or not.
        /// </summary>
        bool IsUs { set; }

        /// <summary>
        /// Gets or sets the text to be shown on speed limit.
        /// </summary>
        string SpeedLimit { set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user is overspeeding or not.
        /// </summary>
        bool IsOverSpeeding { set; }

        /// <summary>
        /// Gets or sets the speed measure.
        /// </summary>
        GenericMeasure Speed { set; }

        /// <summary>
        /// Gets or sets the distance measure.
        /// </summary>
        GenericMeasure DistanceMeasure { set; }

        /// <summary>
        /// Event fired when the user holds on the Speed control
        /// </summary>
        event EventHandler<System.Windows.Input.GestureEventArgs> SpeedHold;

        /// <summary>
        /// Event fired when the user holds on the Distance control
        /// </summary>
        event EventHandler<System.Windows.Input.GestureEventArgs> DistanceHold;

        /// <summary>
        /// Event fired when the user holds on the Time control
        /// </summary>
        event EventHandler<System.Windows.Input.GestureEventArgs> TimeHold;

        /// <summary>
        /// Sets time measure. It's calculated by the Advanced Dashboard itself for now.
        /// </summary>
        /// <param name="timeMeasure">The GenericMeasure in timeMeasure.unit.</param>
        /// <param name="trafficDealy">Traffic delay time in seconds.</param>
        /// <param name="trafficState">Updating traffic state <see cref="TrafficRequestState"/>.</param>
        /// <param name="trafficEnabled">
        /// Whether traffic updates have been enabled by user setting, only for indicating status in TimeToDestinationSubPanel.
        /// </param>
        /// <param name="isOffline">Is Offline</param>
        void SetTimeMeasure(GenericMeasure timeMeasure, double trafficDealy, TrafficRequestState trafficState, bool trafficEnabled, bool isOffline);
    }
}

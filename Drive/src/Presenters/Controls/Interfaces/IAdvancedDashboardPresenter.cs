/*
 * Advanced dashboard contract: show on a chosen group, close, check whether it is open, terminate,
 * and raise ValuesReset.
 */
using System;

namespace Drive.Presenters.Controls.Interfaces
{
    /// <summary>
    /// SpeedLimit to MapOrientation are 0 to 4, and DistanceAssistance = Reset gives both names the
    /// value 3, so they compare equal and Show's default of Reset is also DistanceAssistance.
    /// </summary>
    public enum AdvanceDashboardModes { SpeedLimit, Distance, Time, Reset, MapOrientation, DistanceAssistance = Reset }

    public interface IAdvancedDashboardPresenter
    {
        event EventHandler ValuesReset;

        void Close();
        bool IsOpen();
        void Show(AdvanceDashboardModes selectedGroup = AdvanceDashboardModes.Reset);
        void Terminate();
    }
}

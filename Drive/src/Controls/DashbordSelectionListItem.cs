using Drive.Presenters.Controls.Interfaces;

namespace Drive.Controls
{
    /// <summary>
    /// One choice in the advanced dashboard: a radio item that carries the dashboard measure it selects.
    /// </summary>
    public class DashbordSelectionListItem : RadioButtonListItem
    {
        public DashboardMeasureTypes MeasureType { get; set; }
    }
}

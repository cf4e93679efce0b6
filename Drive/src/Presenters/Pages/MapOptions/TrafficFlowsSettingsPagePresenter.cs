/*
 * Presenter for the traffic flows settings page; Setup only stores the page, cast to its concrete
 * type.
 */
#region using


using Drive.Model.Interfaces;
using Drive.Pages.MapOptions;
using Drive.Services.Interfaces;

#endregion

namespace Drive.Presenters.Pages.MapOptions
{
    public class TrafficFlowsSettingsPagePresenter : ApplicationPagePresenter
    {
        private TrafficFlowsSettingsPage page;

        public override void Setup(FrameworkExtensions.IPage page)
        {
            this.page = (TrafficFlowsSettingsPage)page;
        }
    }
}

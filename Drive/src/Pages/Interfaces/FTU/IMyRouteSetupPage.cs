/*
 * My Route setup page view contract: two write-only texts and click events for setting up a first
 * commute and for finishing.
 */
using System.Windows;
using Drive.FrameworkExtensions;

namespace Drive.Pages.Interfaces.FTU
{
    public interface IMyRouteSetupPage : IPage
    {
        string PageTitle { set; }
        string CloudInfoText { set; }

        event RoutedEventHandler SetupFirstCommuteButtonClick;
        event RoutedEventHandler FinishButtonClick;
    }
}

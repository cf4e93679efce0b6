/*
 * Licence page view contract: a caller pushes four texts through write-only setters and listens
 * for the continue click.
 */
using System.Windows;
using Drive.FrameworkExtensions;

namespace Drive.Pages.Interfaces.FTU
{
    public interface ILicensePage : IPage
    {
        string PageTitleText { set; }
        string LicenseDescriptionText { set; }
        string FeatureListText { set; }
        string GlobalNavigationInfoText { set; }

        event RoutedEventHandler ContinueButtonClick;
    }
}

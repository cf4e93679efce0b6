/*
 * Windows Phone page code-behind that passes each device orientation change to its scrollable
 * container and has a tap handler that opens the country list page.
 */
using Drive.FrameworkExtensions;
using Microsoft.Phone.Controls;
using System.Windows;

namespace Drive.Pages
{
  public partial class NavigationLicenseCorePage : ApplicationPage
  {
    public NavigationLicenseCorePage()
    {
      InitializeComponent();

      // Subscribed in the constructor, so each rotation after the page is built reaches the
      // container.
      OrientationChanged += OnOrientationChanged;
    }

    private void OnOrientationChanged(object sender, OrientationChangedEventArgs e)
    {
      ScrollableContainer.Orientation = e.Orientation;
    }

    private void OnShowCountriesTap(object sender, RoutedEventArgs e)
    {
      NavigationHelper.Navigate("/Pages/NavigationLicenseCountryListPage.xaml");
    }
  }

}

/*
 * Presents an info page with a "don't show again" checkbox. The checkbox value is saved to
 * PageState when the page is left and restored when it is shown again. OK saves the setting when
 * the box is checked, then opens the car location page.
 */
using Drive.FrameworkExtensions;
using Drive.Pages.Interfaces;
using Drive.Services.Interfaces;

using System.Windows;
using System.Windows.Navigation;

namespace Drive.Presenters.Pages
{
    public class MyCarLocationInfoPagePresenter : ApplicationPagePresenter
    {
        private IMyCarLocationInfoPage infoPage;

        public override void Setup(Drive.FrameworkExtensions.IPage page)
        {
            this.infoPage = page as IMyCarLocationInfoPage;
            this.infoPage.OkButtonClick += OnOkButtonClicked;

            this.infoPage.NavigatedTo += OnNavigatedTo;
            this.infoPage.NavigatingFrom += OnNavigatingFrom;
        }

        private void OnNavigatedTo(object sender, NavigationEventArgs e)
        {
            if (infoPage.PageState.ContainsKey("IsDontShowAgainChecked"))
            {
                // The unboxing cast relies on OnNavigatingFrom having stored a bool under this
                // key.
                infoPage.IsDontShowAgainChecked = (bool)this.infoPage.PageState["IsDontShowAgainChecked"];
            }
        }

        private void OnNavigatingFrom(object sender, NavigatingCancelEventArgs e)
        {
            this.infoPage.PageState["IsDontShowAgainChecked"] = this.infoPage.IsDontShowAgainChecked;
        }

        private void OnOkButtonClicked(object sender, RoutedEventArgs e)
        {
            // Leaving the box unchecked keeps the setting as it is rather than setting it to
            // false.
            if (this.infoPage.IsDontShowAgainChecked)
            {
                ApplicationContext.Services.AppSettings.MyCarLocationInfoShown = true;
            }
            NavigationHelper.Navigate("/Pages/MyCarLocationPage.xaml");
            // The info page leaves the back stack after navigating, so Back from the car location
            // page skips it.
            NavigationHelper.RemoveBackEntryWhenNavigated();
        }
    }
}

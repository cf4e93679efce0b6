using Drive.Services.Interfaces;
using System;
using Drive.Pages.Interfaces;
using Drive.Services;
using Microsoft.Phone.Controls;
using Drive.Presenters.Pages.Interfaces;
using Drive.FrameworkExtensions;

namespace Drive.Presenters.Pages
{
    public class CopyrightsPagePresenter : ICopyrightsPagePresenter
    {
        private ICopyrightsPage copyrightsPage;
        private IAppSettingsService appSettings;

        public CopyrightsPagePresenter(ICopyrightsPage page)
        {
            copyrightsPage = page;
            copyrightsPage.OrientationChanged += OnPageOrientationChanged;
        }

        public void NavigateToSRTMSite()
        {
            var uri = new Uri("http://srtm.csi.cgiar.org", UriKind.Absolute);
            GoToSite(uri);
        }

        public void NavigateToOnPlanetarySite()
        {
            var uri = new Uri("http://planetaryvisions.com", UriKind.Absolute);
            GoToSite(uri);
        }

        public void NavigateToNavInfoSite()
        {
            var uri = new Uri("http://www.nav2.com.cn", UriKind.Absolute);
            GoToSite(uri);
        }

        public void NavigateToNavTeqSite()
        {
            var uri = new Uri("http://www.navteq.com", UriKind.Absolute);
            GoToSite(uri);
        }

        public void NavigateToOpenSourcePage()
        {
            NavigationHelper.Navigate("/Pages/OpenSourceSoftwarePage.xaml");
        }

        private void OnPageOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            copyrightsPage.PageScrollableContainer.Orientation = e.Orientation;
        }

        private void GoToSite(Uri uri)
        {
            // The settings service is resolved on first use and then kept.
            if (appSettings == null)
            {
                ResolveAppSettingsService();
            }
            if (appSettings.Online)
            {
                FwUtils.OpenExternalLink(uri);
                return;
            }
            
            // When offline, the URI is captured in the dialog's action, so the link opens only if
            // the dialog runs that action.
            ShowGoOnlineDialog(uri);
        }

        private void ShowGoOnlineDialog(Uri uri)
        {
            copyrightsPage.ShowGoOnlineDialog(
                () =>
                {
                    FwUtils.OpenExternalLink(uri);
                });
        }

        private void ResolveAppSettingsService()
        {
            appSettings = ApplicationContext.Services.AppSettings;
        }
    }
}

/*
 * Presents the terms and privacy menu. Privacy and Notices navigate to pages inside the app. Terms
 * opens the external terms page once the app is online, or through the go-online dialog when it is
 * offline. Scroll state is saved each time the page is left but reloaded only after tombstoning,
 * and orientation changes go to the scrollable container.
 */
namespace Drive.Presenters.Pages
{
    using System;
    using System.Windows;
    using Services;
    using Drive.Pages.Interfaces;
    using Services.Interfaces;
    using FrameworkExtensions;

    public class TermsAndPrivacyPagePresenter : ApplicationPagePresenter
    {
        private ITermsAndPrivacyPage termsAndPrivacyPage;
        private IAppSettingsService appSettings;

        public override void Setup(IPage page)
        {
            termsAndPrivacyPage = (ITermsAndPrivacyPage)page;

            termsAndPrivacyPage.NoticesClick += OnNoticesClicked;
            termsAndPrivacyPage.PrivacyClick += OnPrivacyClicked;
            termsAndPrivacyPage.TermsClick += OnTermsClicked;

            termsAndPrivacyPage.NavigatedTo += OnNavigatedTo;
            termsAndPrivacyPage.NavigatedFrom += OnNavigatedFrom;
            termsAndPrivacyPage.OrientationChanged += OnOrientationChanged;

            termsAndPrivacyPage.PageScrollableContainer.Title = ApplicationService.ProductNameCapital;
            termsAndPrivacyPage.PageScrollableContainer.TitleFlowDirection = FlowDirection.LeftToRight;
        }

        private void OnOrientationChanged(object sender, Microsoft.Phone.Controls.OrientationChangedEventArgs e)
        {
            termsAndPrivacyPage.PageScrollableContainer.Orientation = e.Orientation;
        }

        private void OnNavigatedTo(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Scroll state is reloaded only when the page returns from tombstoning; on other
            // navigations the container keeps its current state.
            if (termsAndPrivacyPage.ComingBackFromTombstoning)
            {
                termsAndPrivacyPage.PageScrollableContainer.LoadStateFrom(termsAndPrivacyPage.PageState);
            }
        }

        private void OnNavigatedFrom(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            termsAndPrivacyPage.PageScrollableContainer.SaveStateTo(termsAndPrivacyPage.PageState);
        }

        private void OnTermsClicked(object sender, EventArgs e)
        {
            // App settings are fetched on the first Terms click because Setup does not set them.
            if (appSettings == null)
            {
                appSettings = ApplicationContext.Services.AppSettings;
            }
            var isOnline = appSettings.Online;

            // When offline, the page dialog receives NavigateToTermsPage and decides whether to
            // run it.
            if (!isOnline)
            {
                ShowGoOnlineDialog(NavigateToTermsPage);
            }
            else
            {
                NavigateToTermsPage();
            }
        }

        private void OnPrivacyClicked(object sender, EventArgs e)
        {
            // In-app navigation needs no online check here; those pages check before they open any
            // link.
            NavigationHelper.Navigate("/Pages/PrivacyPage.xaml");
        }

        private void OnNoticesClicked(object sender, EventArgs e)
        {
            NavigationHelper.Navigate("/Pages/NoticesPage.xaml");
        }

        private void ShowGoOnlineDialog(Action action)
        {
            termsAndPrivacyPage.ShowGoOnlineDialog(action);
        }

        private void NavigateToTermsPage()
        {
            Uri uri = new Uri("https://legal.vendor.example/terms/serviceterms/", UriKind.Absolute);
            FwUtils.OpenExternalLink(uri);
        }
    }
}

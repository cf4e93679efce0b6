/*
 * Presenter for the about page. Setup wires the page events, fills in the app and map version
 * texts, and hides the credits item and the improvement item when a feature switch or the variant
 * flag calls for it. Tapped items open pages inside the app, while support opens an external site,
 * through a go-online dialog when the app is offline. Scroll state is restored after tombstoning
 * and saved on leaving; leaving also cancels a pending version retrieval task and disposes the map
 * version model.
 */
using Drive.Presenters.Pages;
using Microsoft.Phone.Controls;
using System;
using System.Windows.Navigation;
using WPCommon;
using Drive.FrameworkExtensions;
using Drive.Utils;
using Microsoft.Phone.Shell;
using System.Windows;
using Drive.Services.Interfaces;
using Drive.Pages.Interfaces;
using Drive.Services;
using Drive.Presenters.Pages.Interfaces;

namespace Drive.Presenters.Pages
{
    public class AboutPagePresenter : ApplicationPagePresenter
    {
        /// <summary>
        /// Holds a version retrieval task, which OnNavigatedFrom cancels when the page is left.
        /// </summary>
        private readonly HERE.Common.LatestWinsTaskExecutor versionRetrievalExecutor = new HERE.Common.LatestWinsTaskExecutor();
        private IAboutPage aboutPage;
        private IAppSettingsService appSettings;
        /// <summary>
        /// Created in SetVersionTexts only when the variant flag is set, and disposed and cleared
        /// on navigation away; otherwise it stays null.
        /// </summary>
        private ChinaMapVersionModel chinaMapVersionModel = null;

        #region IApplicationPage implementation

        /// <summary>
        /// Every handler wired here reads aboutPage, which is assigned on the first line, before
        /// any subscription is made.
        /// </summary>
        public override void Setup(IPage page)
        {
            aboutPage = (IAboutPage)page;
            SetVersionTexts();
            aboutPage.NavigatedTo += OnNavigatedTo;
            aboutPage.NavigatedFrom += OnNavigatedFrom;
            aboutPage.OrientationChanged += OnOrientationChanged;
            aboutPage.CreditsTapped += OnCreditsTapped;
            aboutPage.SupportTapped += OnSupportTapped;
            aboutPage.TermsAndPrivacyTapped += OnTermsAndPrivacyTapped;
            aboutPage.ImprovementTapped += OnImprovementTapped;

            //set page titles
            aboutPage.PageScrollableContainer.Title = ApplicationService.ProductNameCapital;
            // Forces the title to lay out left to right, whatever the surrounding flow direction
            // is.
            aboutPage.PageScrollableContainer.TitleFlowDirection = System.Windows.FlowDirection.LeftToRight;

            //check for additional items visibility
            bool creditsEnabled = FeatureSwitcher.IsEnabled(FeatureSwitcher.Feature.Credits);

            if (!creditsEnabled)
            {
                aboutPage.SetCreditsItemVisibility(Visibility.Collapsed);
            }

            if (ApplicationService.IsChinaVariant)
                aboutPage.SetImprovementItemVisibility(Visibility.Collapsed);
        }

        #endregion

        #region Event handlers

        private void OnTermsAndPrivacyTapped(object sender, EventArgs e)
        {
            NavigationHelper.Navigate("/Pages/TermsAndPrivacyPage.xaml");
        }

        private void OnImprovementTapped(object sender, EventArgs e)
        {
            NavigationHelper.Navigate("/Pages/ImprovementProgramPage.xaml");
        }

        /// <summary>
        /// Handles tapping credits item.
        /// </summary>
        private void OnCreditsTapped(object sender, EventArgs e)
        {
            NavigationHelper.Navigate("/Pages/CreditsPage.xaml");
        }

        /// <summary>
        /// Handles tapping support item.
        /// </summary>
        private void OnSupportTapped(object sender, EventArgs e)
        {
            // The settings service is resolved on the first support tap and then reused.
            if (appSettings == null)
            {
                appSettings = ApplicationContext.Services.AppSettings;
            }

            if (!appSettings.Online)
            {
                // The navigation is passed in as the dialog's action, so while offline the site
                // opens only through the dialog.
                ShowGoOnlineDialog(NavigateToSupportPage);
                return;
            }

            NavigateToSupportPage();
        }
        
        /// <summary>
        /// Handles page being navigated to event.
        /// </summary>
        private void OnNavigatedTo(object sender, NavigationEventArgs e)
        {
            // Scroll state is restored only when the page comes back from tombstoning; on any
            // other arrival the container is left as it is.
            if (aboutPage.ComingBackFromTombstoning)
            {
                aboutPage.PageScrollableContainer.LoadStateFrom(aboutPage.PageState);
            }
        }

        /// <summary>
        /// Handles page being navigated from.
        /// </summary>
        private void OnNavigatedFrom(object sender, NavigationEventArgs e)
        {
            // Saved on every departure, so a later restore after tombstoning finds the current
            // scroll state.
            aboutPage.PageScrollableContainer.SaveStateTo(aboutPage.PageState);
            versionRetrievalExecutor.CancelOwnedTask();
            // Clearing the field after disposal means that repeated departures dispose the model
            // only once.
            if (chinaMapVersionModel != null)
            {
                chinaMapVersionModel.Dispose();
                chinaMapVersionModel = null;
            }
        }

        /// <summary>
        /// Handles page orientation changes.
        /// </summary>
        private void OnOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            aboutPage.PageScrollableContainer.Orientation = e.Orientation;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Sets application version texts.
        /// </summary>
        private void SetVersionTexts()
        {
            string appVersion = ApplicationService.GetCurrentVersionNumber();
            string mapVersion = ApplicationService.NmaaRuntime.MapVersion;
            aboutPage.SetVersionText(appVersion);
            aboutPage.SetMapVersionText(mapVersion);

            if (ApplicationService.IsChinaVariant)
            {
                // The model receives a delegate rather than a value, so the ISBN is read from the
                // runtime only when the model asks for it.
                chinaMapVersionModel = new ChinaMapVersionModel(() => {
                    return ApplicationService.NmaaRuntime.Isbn;
                });
                aboutPage.SetChinaMapVersionModel(chinaMapVersionModel);
            }
        }

        /// <summary>
        /// Opens the support website in the external browser.
        /// </summary>
        private void NavigateToSupportPage()
        {
            // Fixed absolute support address, opened in the external browser.
            Uri supportUrl = new Uri("https://support.example/wp8/drive", UriKind.Absolute);
            FwUtils.OpenExternalLink(supportUrl);
        }

        private void ShowGoOnlineDialog(Action action)
        {
            aboutPage.ShowGoOnlineDialog(action);
        }

        #endregion
    }
}

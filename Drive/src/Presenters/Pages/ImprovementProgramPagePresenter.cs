/*
 * Manages a page with an analytics opt-in toggle. While the page is shown, the choice is held in
 * analyticsEnabled. When the page is navigated to, it is restored from page state if any entry
 * exists, else taken as the inverse of analytics.OptOut. Navigating forward away saves the choice
 * into page state. Navigating back commits it to analytics.OptOut only if it differs. The
 * more-info link opens the external page at once when the app is online, else through a go-online
 * dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using Drive.FrameworkExtensions;
using Drive.Pages.Interfaces;
using Drive.Services;
using Drive.Services.Interfaces;
using Microsoft.Phone.Controls;
using HERE.Analytics;

namespace Drive.Presenters.Pages
{
    public class ImprovementProgramPagePresenter : ApplicationPagePresenter
    {
        private IImprovementProgramPage improvementProgramPage;
        private Services.Interfaces.IAnalyticsService analytics;
        private bool analyticsEnabled;

        #region IScbePagePresenter implementation

        public override void Setup(IPage page)
        {
            improvementProgramPage = (IImprovementProgramPage)page;
            analytics = ApplicationContext.Services.Analytics;

            improvementProgramPage.OrientationChanged += OnPageOrientationChanged;
            improvementProgramPage.NavigatedTo += OnPageNavigatedTo;
            improvementProgramPage.NavigatedFrom += OnPageNavigatedFrom;
            
            improvementProgramPage.MoreInfoLinkTap += OnMoreInfoLinkTapped;
            improvementProgramPage.AnalyticsToggleSwitchClick += OnAnalyticsToggleSwitchClicked;

            improvementProgramPage.PageScrollableContainer.Title = ApplicationService.ProductNameCapital;
            improvementProgramPage.PageScrollableContainer.TitleFlowDirection = FlowDirection.LeftToRight;
        }

        private void OnPageNavigatedTo(object sender, NavigationEventArgs e)
        {
            IDictionary<string, object> pageState = improvementProgramPage.PageState;

            // Any entry counts, so when state is present the checkbox key must be there and hold a
            // bool, or the lookup or cast throws.
            if (pageState.Count > 0)
            {
                analyticsEnabled = (bool) pageState["AnalyticsCheckBox.IsChecked"];
            }
            else
            {
                analyticsEnabled = !analytics.OptOut;
            }

            improvementProgramPage.AnalyticsEnabled = analyticsEnabled;

            // State is restored after the toggle has been set, so the loaded container state is
            // applied last.
            if (improvementProgramPage.ComingBackFromTombstoning)
            {
                // Restore the page state. Do this after initializing the slide toggle switch.
                improvementProgramPage.PageScrollableContainer.LoadStateFrom(pageState);
            }
        }

        private void OnPageNavigatedFrom(object sender, NavigationEventArgs e)
        {
            // Save the page state.
            IDictionary<string, object> pageState = improvementProgramPage.PageState;

            // Example: leaving by Back with analyticsEnabled true and OptOut true, the values
            // match, so OptOut becomes false; with OptOut already false, nothing is written.
            if (e.NavigationMode != NavigationMode.Back)
            {
                // Save resources only when this is a fresh navigation.
                pageState["AnalyticsCheckBox.IsChecked"] = analyticsEnabled;
            }
            else if (analytics.OptOut == analyticsEnabled)
            {
                // The OptOut setting in analytics differs from the analyticsEnabled value, set the new setting.
                analytics.OptOut = !analyticsEnabled;
            }

            // The scrollable container's state is saved on both paths.
            improvementProgramPage.PageScrollableContainer.SaveStateTo(pageState);
        }

        private void OnPageOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            improvementProgramPage.PageScrollableContainer.Orientation = e.Orientation;
        }

        #endregion

        private void OnAnalyticsToggleSwitchClicked(object sender, RoutedEventArgs e)
        {
            // The toggle's current value is taken as the new choice and written back to the page
            // so that both agree.
            analyticsEnabled = improvementProgramPage.AnalyticsEnabled;
            improvementProgramPage.AnalyticsEnabled = analyticsEnabled;
        }
        public void OnMoreInfoLinkTapped(object sender, GestureEventArgs e)
        {
            // The online flag decides whether the link opens directly or only after the go-online
            // dialog.
            var s = ApplicationContext.Services.AppSettings;
            bool app_online = s.Online;
            Uri uriPrivacyPage = new Uri("http://privacy.example/improvementprogram", UriKind.Absolute);
            if (app_online)
            {
                FwUtils.OpenExternalLink(uriPrivacyPage);
            }
            else
            {
                ShowGoOnlineDialog(uriPrivacyPage);
            }
        }

        private void ShowGoOnlineDialog(Uri uri)
        {
            // The lambda captures the uri; the page decides when to run it.
            improvementProgramPage.ShowGoOnlineDialog(() => { FwUtils.OpenExternalLink(uri); });
        }        
    }
}

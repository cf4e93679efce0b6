using System;
using System.Windows;
using System.Windows.Controls;
using Drive.Controls;
using Drive.Presenters.Pages;
using Drive.Presenters.Pages.Interfaces;
using Drive.Pages.Interfaces;
using Drive.Utils;
using Drive.FrameworkExtensions;
using System.Windows.Input;
using Drive.Common.Assets.i18n;
using Microsoft.Phone.Controls;

namespace Drive.Pages
{
    public partial class CopyrightsPage : ApplicationPage, ICopyrightsPage
    {
        private ICopyrightsPagePresenter presenter;

        public CopyrightsPage()
        {
            InitializeComponent();
            // Created after InitializeComponent, so named controls such as ScrollableContainer
            // already exist if the presenter reads them through this view.
            presenter = new CopyrightsPagePresenter(this);
        }

        public ScrollableContainer PageScrollableContainer
        {
            get { return ScrollableContainer; }
        }

        /// <summary>
        /// Passes the action unchanged to the shared helper, with a localized message and this page
        /// as the dialog's owner.
        /// </summary>
        public void ShowGoOnlineDialog(Action action)
        {
            CommonDialogHelper.ShowGoOnlineDialog(
                StringResources.wp7_drive_go_online_to_open_internet_dlg,
                action, this);
        }

        /// <summary>
        /// Link handlers ignore the sender and tap data and make one presenter call each.
        /// </summary>
        private void OnSRTMLinkTapped(object sender, System.Windows.Input.GestureEventArgs e)
        {
            presenter.NavigateToSRTMSite();
        }

        private void OnOpenSourceLinkTapped(object sender, System.Windows.Input.GestureEventArgs e)
        {
            presenter.NavigateToOpenSourcePage();
        }

        private void OnPlanetaryLinkTapped(object sender, System.Windows.Input.GestureEventArgs e)
        {
            presenter.NavigateToOnPlanetarySite();
        }

        private void OnNavInfoLinkTapped(object sender, System.Windows.Input.GestureEventArgs e)
        {
            presenter.NavigateToNavInfoSite();
        }

        private void OnNavTeqLinkTapped(object sender, System.Windows.Input.GestureEventArgs e)
        {
            presenter.NavigateToNavTeqSite();
        }
    }
}

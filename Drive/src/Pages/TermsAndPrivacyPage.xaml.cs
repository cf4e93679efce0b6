/*
 * Forwards clicks on the terms, privacy and notices list items, the scroll container and a
 * go-online prompt to code that uses the page through ITermsAndPrivacyPage.
 */
using System;
using System.Windows;
using Drive.Controls;
using Drive.FrameworkExtensions;
using Drive.Pages.Interfaces;
using Drive.Utils;
using Drive.Common;
using Drive.Common.Assets.i18n;

namespace Drive.Pages
{
    public partial class TermsAndPrivacyPage : ApplicationPage, ITermsAndPrivacyPage
    {
        /// <summary>
        /// Handlers live on the list item controls, so subscribing before InitializeComponent has
        /// run would fail on an unset field.
        /// </summary>
        public event RoutedEventHandler TermsClick
        {
            add { TermsListItem.Click += value; }
            remove { TermsListItem.Click -= value; }
        }
        public event RoutedEventHandler PrivacyClick
        {
            add { PrivacyListItem.Click += value; }
            remove { PrivacyListItem.Click -= value; }
        }
        public event RoutedEventHandler NoticesClick
        {
            add { NoticesListItem.Click += value; }
            remove { NoticesListItem.Click -= value; }
        }

        public TermsAndPrivacyPage()
        {
            InitializeComponent();
        }

        public ScrollableContainer PageScrollableContainer { get { return ScrollableContainer; } }

        public void ShowGoOnlineDialog(Action proceedAction)
        {
            // Shows the shared localized go-online message with this page as owner and passes
            // proceedAction along unchanged.
            CommonDialogHelper.ShowGoOnlineDialog(StringResources.wp7_drive_go_online_to_open_internet_dlg, proceedAction, this);
        }     
    }
}

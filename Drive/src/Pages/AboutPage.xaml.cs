/*
 * Runs the about page. Taps on the support, improvement, terms and credits list items are exposed
 * as events, and callers can fill in the app and map version texts, show China map version data,
 * set whether two items are visible, and open a go-online dialog. The events add and remove
 * handlers directly on each list item's Tap, so the page itself keeps no subscription state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Drive.ClientComponents.Controls;
using Drive.Common.Assets.i18n;
using Drive.Controls;
using Drive.Messages;
using Drive.Common.Messages;
using Drive.Pages.Interfaces;
using Drive.Services.Interfaces;
using Drive.Utils;
using WPCommon;

namespace Drive.Pages
{
    public partial class AboutPage : IAboutPage
    {
        
        /// <summary>
        /// Subscribing attaches the handler straight to the list item's Tap, so handlers receive
        /// the list item, not the page, as sender. The other three events follow the same pattern.
        /// </summary>
        public event EventHandler<GestureEventArgs> SupportTapped
        {
            add { this.SupportListItem.Tap += value; }
            remove { this.SupportListItem.Tap -= value; }
        }

        public event EventHandler<GestureEventArgs> ImprovementTapped
        {
            add { this.ImprovementListItem.Tap += value; }
            remove{this.ImprovementListItem.Tap -= value;}
        }

        public event EventHandler<GestureEventArgs> TermsAndPrivacyTapped
        {
            add { this.TermsListItem.Tap += value; }
            remove{this.TermsListItem.Tap -= value;}
        }

        public event EventHandler<GestureEventArgs> CreditsTapped
        {
            add { this.CreditsListItem.Tap += value; }
            remove{this.CreditsListItem.Tap -= value;}
        }
        
        public Drive.Controls.ScrollableContainer PageScrollableContainer
        {
            get
            {
                return this.ScrollableContainer;
            }
        }
        
        public AboutPage()
        {
            this.InitializeComponent();
        }

        public void SetVersionText(string version)
        {
            // The version is inserted into a localized template through string.Format. A null
            // version is formatted as an empty slot rather than failing.
            this.AppVersionTextBlock.Text = string.Format(StringResources.wp_drive_about_version, version);
            
        }

        public void SetMapVersionText(string mapVersion)
        {
            // Null or empty input returns early, so the run keeps whatever text it already had
            // instead of showing a template with a blank version.
            if(string.IsNullOrEmpty(mapVersion))
                return;

            this.MapVersionRun.Text = string.Format (StringResources.MAP_DATA_VERSION_TEMPLATE, mapVersion);
        }
		
		
        /// <summary>
        /// Setting the model as the panel's DataContext lets the panel's XAML bindings read their
        /// values from it. The panel is then made visible, and nothing on this page hides it again.
        /// </summary>
        public void SetChinaMapVersionModel(ChinaMapVersionModel model)
        {
            this.ChinaMapVersions.DataContext = model;
            this.ChinaMapVersions.Visibility = Visibility.Visible;
        }

        public void SetImprovementItemVisibility(Visibility visiblity)
        {
            ImprovementListItem.Visibility = visiblity;
        }

        public void SetCreditsItemVisibility(Visibility visiblity)
        {
            CreditsListItem.Visibility = visiblity;
        }

        public void ShowGoOnlineDialog(Action proceedAction)
        {
            // The page itself is passed to the helper together with the action for the proceed
            // choice.
            CommonDialogHelper.ShowGoOnlineDialog (StringResources.wp7_drive_go_online_to_open_internet_dlg,proceedAction,this,true);
        }
    }
}

/*
 * Exposes the privacy page's policy link and privacy text as events for code behind IPrivacyPage.
 * The text is rebuilt from a localized template on each visit, so the product name reads correctly
 * in right-to-left languages.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using Drive.Controls;
using Drive.FrameworkExtensions;
using Drive.Pages.Interfaces;
using Drive.Utils;
using Drive.Common;
using Drive.Common.Assets.i18n;
using Drive.Services;
using Microsoft.Xna.Framework.Input;
using GestureEventArgs = System.Windows.Input.GestureEventArgs;

namespace Drive.Pages
{
    public partial class PrivacyPage : ApplicationPage, IPrivacyPage
    {
        public event RoutedEventHandler PrivacyClick
        {
            add { PrivacyPolicyHyperlink.Click += value; }
            remove { PrivacyPolicyHyperlink.Click -= value; }
        }

        public event EventHandler<GestureEventArgs> YourPrivacyTap
        {
            add { YourPrivacyLink.Tap += value; }
            remove { YourPrivacyLink.Tap -= value; }
        }
        public ScrollableContainer PageScrollableContainer { get { return ScrollableContainer; } }
        public PrivacyPage()
        {
            this.InitializeComponent();
         }

        public void ShowGoOnlineDialog( Action proceedAction)
        {
            CommonDialogHelper.ShowGoOnlineDialog(StringResources.wp7_drive_go_online_to_open_internet_dlg, proceedAction, this);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Runs on every visit. Text is reassigned first, so runs from earlier visits are
            // discarded rather than piling up.
            SetupText();
        }

        private void SetupText()
        {
            if(FwUtils.IsRightToLeft())
            {
                // Formatting with an empty string removes the placeholder and leaves only the
                // translated sentence.
                YourPrivacyLink.Text = string.Format(StringResources.wplegal_about_privacy_supplement, string.Empty);
                // The name goes in its own left-to-right Run so its characters are not reordered
                // inside right-to-left text.
                Run appName = new Run { FlowDirection = FlowDirection.LeftToRight, Text = ApplicationService.ProductName };
                // The template's placeholder is taken to be either first or last: a template like
                // "{0} ..." gets the name at the front, and any other gets it at the end.
                if(StringResources.wplegal_about_privacy_supplement.StartsWith("{", StringComparison.InvariantCultureIgnoreCase))
                    YourPrivacyLink.Inlines.Insert(0, appName);
                else
                    YourPrivacyLink.Inlines.Add(appName);
            }
            else
            {
                YourPrivacyLink.Text = string.Format(StringResources.wplegal_about_privacy_supplement, ApplicationService.ProductName);
            }
        }

        /// <summary>
        /// Dims the touched element to half opacity as press feedback, and the completed handler
        /// restores it.
        /// </summary>
        private void OnYourPrivacyManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            (sender as UIElement).Opacity = 0.5;
        }

        private void OnYourPrivacyManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            (sender as UIElement).Opacity = 1;
        }
    }
}

/*
 * Code-behind for a voice reinstallation page with two screens: an initial prompt and an
 * install-progress view. InstallState switches between them. The Yes and No button handlers pass
 * each click on through page-level events. While installing, UpdateDownloadProgress switches
 * between an indeterminate bar and a determinate one depending on the progress value.
 * UpdateCompleted then navigates to the default page, and ShowDialog opens dialogs over this page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
//using Drive.App.Voices;
using Drive.Common.Assets.i18n;
using Drive.Controls;
using Drive.Controls.Toolkit;
using Drive.FrameworkExtensions;
using Drive.Pages.Interfaces.FTU;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Drive.Pages.FTU
{
    public partial class VoiceReinstallationPage : ApplicationPage, IVoiceReinstallationPage
    {
        /// <summary>
        /// Setting this keeps exactly one of the two bars visible. The getter checks only the
        /// indeterminate bar, because the setter always flips both bars together.
        /// </summary>
        private bool ShowPrepearingInstallationProgressBar
        {
            get
            {
                return IndeterminateInstallVoiceProgressBar.Visibility == Visibility.Visible;
            }

            set
            {
                IndeterminateInstallVoiceProgressBar.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                InstallVoiceProgressBar.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public event System.EventHandler<EventArgs> YesButtonClick;

        public event System.EventHandler<EventArgs> NoButtonClick;

        public string InstallVoiceCountText
        {
            get
            {
                return InstallVoiceCount.Text;
            }

            set
            {
                InstallVoiceCount.Text = value;
            }
        }

        public VoiceReinstallationPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// True shows the install container and hides the initial one. The getter reads only the
        /// initial container, since the setter always keeps the two containers opposite.
        /// </summary>
        public bool InstallState
        {
            get
            {
                return InitialContainer.Visibility == Visibility.Collapsed;
            }

            set
            {
                if (value)
                {
                    InitialContainer.Visibility = Visibility.Collapsed;
                    VoiceInstallContainer.Visibility = Visibility.Visible;
                }
                else
                {
                    InitialContainer.Visibility = Visibility.Visible;
                    VoiceInstallContainer.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// A progress of zero or less counts as not yet started. For example, 0 shows the
        /// indeterminate bar and replaces the given subtitle with the preparing-download text. A
        /// value of 0.4 shows the determinate bar set to 0.4 with the given subtitle.
        /// </summary>
        public void UpdateDownloadProgress(double progress, string subtitle, string overallProcessText)
        {
            if (progress > 0)
            {
                ShowPrepearingInstallationProgressBar = false;
                InstallVoiceProgressBar.Value = progress;
                InstallVoiceSubtitleText.Text = subtitle;
            }
            else
            {
                ShowPrepearingInstallationProgressBar = true;
                InstallVoiceSubtitleText.Text = StringResources.wp_drive_PreparingDownload;
            }

            // The overall text is updated in both branches, so it stays current while the download
            // is still preparing.
            UpdatingVoicesCount.Text = overallProcessText;
        }

        public void UpdateCompleted()
        {
            NavigationHelper.NavigateToDefault(this.Uri);
        }

        public void ShowDialog(Dialog dialog)
        {
            dialog.Show(this, 0);
        }

        /// <summary>
        /// Without the null check, a click with no subscribers would throw. Each click sends a new,
        /// empty EventArgs.
        /// </summary>
        private void OnYesButtonClicked(object sender, RoutedEventArgs e)
        {
            if (YesButtonClick != null)
            {
                YesButtonClick(this, new EventArgs());
            }
        }

        private void OnNoButtonClicked(object sender, RoutedEventArgs e)
        {
            if (NoButtonClick != null)
            {
                NoButtonClick(this, new EventArgs());
            }
        }
    }
}

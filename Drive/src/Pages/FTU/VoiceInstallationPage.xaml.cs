using Drive.Common.Assets.i18n;
using Drive.FrameworkExtensions;
using Drive.Pages.Interfaces.FTU;
using System;
using System.Windows;

namespace Drive.Pages.FTU
{
    /// <summary>
    /// First use: download a navigation voice. The two buttons mean skip/download at first, cancel while
    /// downloading and done at the end.
    /// </summary>
    public partial class VoiceInstallationPage : ApplicationPage, IVoiceInstallationPage
    {
        private VoiceInstallationPageState currentState = VoiceInstallationPageState.Initial;

        public event EventHandler<EventArgs> SelectVoiceButtonClick;
        public event EventHandler<EventArgs> LeftButtonClick;
        public event EventHandler<EventArgs> RightButtonClick;
        public event EventHandler<EventArgs> RetryInstallation;
        public event EventHandler<EventArgs> ManageMapsClick;

        /// <summary>
        /// While on, the voice can be chosen.
        /// </summary>
        public bool SelectionMode
        {
            get { return SelectVoiceButton.IsEnabled; }
            set { SelectVoiceButton.IsEnabled = value; }
        }

        public string PageTitleText
        {
            set { pageTitle.Text = value; }
        }

        public string SelectVoiceButtonTitleText
        {
            set { SelectVoiceButton.Title = value; }
        }

        public string SelectVoiceButtonSubTitleText
        {
            set { SelectVoiceButton.SubTitle = value; }
        }

        public bool ShowNoneTTSMessage
        {
            set { NoneTTSMessage.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public string SelectVoiceButtonSizeText
        {
            get { return SelectVoiceButtonSize.Text; }
            set { SelectVoiceButtonSize.Text = value; }
        }

        public VoiceInstallationPageState CurrentState
        {
            get { return currentState; }
        }

        public VoiceInstallationPage()
        {
            InitializeComponent();
            SetPageState(VoiceInstallationPageState.Initial);
        }

        public void SetPageState(VoiceInstallationPageState newState)
        {
            currentState = newState;
            bool initial = newState == VoiceInstallationPageState.Initial;
            bool download = newState == VoiceInstallationPageState.Download;
            SelectionMode = initial;
            DownloadPanel.Visibility = download || newState == VoiceInstallationPageState.Completed ? Visibility.Visible : Visibility.Collapsed;
            ManageMapsLink.Visibility = initial || download ? Visibility.Collapsed : Visibility.Visible;
            RightButton.Visibility = initial ? Visibility.Visible : Visibility.Collapsed;
            RightButton.Content = "download";
            LeftButton.Content = initial ? "skip" : download ? StringResources.wp7_drive_cancel_btn_short : "done";
        }

        public void UpdateDownloadProgress(double progress, string subtitle)
        {
            DownloadProgressBar.Value = progress;
            DownloadProgressText.Text = subtitle;
        }

        public void ShowNoConnectionDialog()
        {
            ShowDialog(StringResources.wp7_drive_download_voice_go_online_dlg, null);
        }

        public void ShowInstalationErrorDialog()
        {
            ShowDialog(StringResources.wp7_drive_voice_installation_err, RetryInstallation);
        }

        public void ShowMemoryFullErrorDialog()
        {
            ShowDialog(StringResources.wp7_drive_voice_download_mem_full_err, null);
        }

        public void EnableDownloadButton(bool enable)
        {
            RightButton.IsEnabled = enable;
        }

        /// <summary>
        /// A message with OK; with a retry handler, a second button retries.
        /// </summary>
        private void ShowDialog(string message, EventHandler<EventArgs> retry)
        {
            var dialog = new Dialog
            {
                Message = message,
                FirstButtonText = StringResources.wp7_drive_ok_btn_short,
                SecondButtonText = retry != null ? "retry" : null,
                CloseCallback = closeReason =>
                {
                    if (closeReason == CloseReason.SecondButton && retry != null)
                        retry(this, EventArgs.Empty);
                }
            };
            Deferred.Execute(() => dialog.Show(this));
        }

        private void OnSelectVoiceButtonClick(object sender, RoutedEventArgs e)
        {
            if (SelectVoiceButtonClick != null)
                SelectVoiceButtonClick(this, EventArgs.Empty);
        }

        private void OnLeftButtonClick(object sender, RoutedEventArgs e)
        {
            if (LeftButtonClick != null)
                LeftButtonClick(this, EventArgs.Empty);
        }

        private void OnRightButtonClick(object sender, RoutedEventArgs e)
        {
            if (RightButtonClick != null)
                RightButtonClick(this, EventArgs.Empty);
        }

        private void OnManageMapsClick(object sender, RoutedEventArgs e)
        {
            if (ManageMapsClick != null)
                ManageMapsClick(this, EventArgs.Empty);
        }
    }
}

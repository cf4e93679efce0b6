/*
 * Shows a roaming warning at most once. CheckRoaming shows it at once when the device is roaming;
 * otherwise it waits for the first RoamingStarted event and then unsubscribes, and Terminate drops
 * a pending subscription. The dialog is skipped if the shared model says it was already shown or
 * if the app is offline. It is shown on the given page, or else on the page in the root frame, or
 * else as a system message box.
 */
namespace Drive.Presenters
{
    using System;
    using System.Windows;
    using FrameworkExtensions;
    using Microsoft.Phone.Controls;
    using Common.Assets.i18n;
    using Services.Interfaces;
    using Model;

    public class RoamingCheckPresenter
    {
        private IDialogPage parentPage;
        private INetworkInfoService networkInfo;

        /// <summary>
        /// Leaves the page unset; it is looked up in the root frame when the dialog is shown.
        /// </summary>
        public RoamingCheckPresenter() : this(null)
        {
        }

        public RoamingCheckPresenter(IDialogPage page)
        {
            this.networkInfo = ApplicationContext.Services.NetworkInfo;
            this.parentPage = page;
        }

        public void CheckRoaming()
        {
            if (networkInfo.IsRoaming())
            {
                ShowRoamingDialog();
            }
            else
            {
                networkInfo.RoamingStarted += OnRoamingStarted;
            }
        }

        public void Terminate()
        {
            networkInfo.RoamingStarted -= OnRoamingStarted;
        }

        private void OnRoamingStarted(object sender, EventArgs e)
        {
            // One-shot handler: it unsubscribes first, so later roaming events do not call it
            // again.
            networkInfo.RoamingStarted -= OnRoamingStarted;
            ShowRoamingDialog();
        }

        private void ShowRoamingDialog()
        {
            if (ApplicationModel.Instance.RoamingDialogShown || !ApplicationContext.Services.AppSettings.Online)
            {
                return;
            }

            var dialog = new Dialog()
            {
                FirstButtonText = StringResources.wp7_drive_ok_btn,
                Message = StringResources.wp7_drive_roaming_dlg
            };
            // The flag is set before any display, so the message-box path also counts as shown.
            ApplicationModel.Instance.RoamingDialogShown = true;
            if (this.parentPage == null)
            {
                // If the root visual is not a frame or its content is not an IDialogPage,
                // parentPage stays null and the message box is used.
                PhoneApplicationFrame rootVisual = Application.Current.RootVisual as PhoneApplicationFrame;
                this.parentPage = rootVisual != null ? rootVisual.Content as IDialogPage : null;
            }
            if (this.parentPage != null)
            {
                dialog.Show(this.parentPage, showGlassBackground: DialogMode.Off);
            }
            else
            {
                MessageBox.Show(StringResources.wp7_drive_roaming_dlg, string.Empty, MessageBoxButton.OK);
            }
        }
    }
}

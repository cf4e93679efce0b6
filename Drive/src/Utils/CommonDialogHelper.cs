/*
 * Shows the app's common modal dialogs on a given page or, when none is given, on the page
 * currently shown in the root frame. The disk-full dialog has one button and runs an optional
 * callback only when that button is pressed. The go-online dialog asks yes or no and has a
 * stay-online check box. Confirming may switch the app setting to online and then runs the
 * required okAction, while any other close runs the optional cancelAction.
 */
using Drive.Common.Assets.i18n;
using Drive.FrameworkExtensions;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Drive.Utils
{
    public class CommonDialogHelper
    {
        public static void ShowDiskFullErrorDialog(Action okAction = null, IDialogPage parentPage = null)
        {
            Dialog diskFulledDialog = new Dialog()
            {
                Message = StringResources.wp7_maploader_not_enough_disk_space_txt,
                FirstButtonText = StringResources.wp7_drive_ok_btn_short,
                CloseCallback = (closeReason) =>
                {
                    // Other close reasons, and a null okAction, close the dialog without running
                    // anything.
                    if (closeReason == CloseReason.FirstButton && okAction != null)
                    {
                        okAction();
                    }
                }
            };
            diskFulledDialog.Show(parentPage ?? CurrentPage());
        }

        /// <summary>
        /// okAction is invoked without a null check, so callers must pass one. Null button texts
        /// fall back to the localized yes and no strings.
        /// </summary>
        public static void ShowGoOnlineDialog(string message, Action okAction, 
            IDialogPage parentPage = null, bool closeCallbackAfterAnimation = false, 
            Action cancelAction = null, string yesButtonText = null, string noButtonText = null)
        {
            CheckBox stayOnline = new CheckBox()
            {
                Content = StringResources.WP_Drive_Online_Chkbox_StayOnline,
                FontSize = AppResources.Get<double>("UI_Application_FontSizeNormal"),
                FontFamily = AppResources.Get<FontFamily>("UI_Application_FontFamily"),
                Foreground = AppResources.Get<Brush>("UI_Dialog_Foreground"),
                Margin = new Thickness(-12,0,-12,0)
            };

            Dialog goOnlineDialog = new Dialog()
            {
                Message = message,
                FirstButtonText = yesButtonText ?? StringResources.wp7_drive_yes_btn_short,
                SecondButtonText = noButtonText ?? StringResources.wp7_drive_no_btn_short,
                CloseCallbackAfterAnimation = closeCallbackAfterAnimation,
                CloseCallback = (CloseReason closeReason) =>
                {
                    if (closeReason == CloseReason.FirstButton)
                    {
                        // The check box is read when the dialog closes, so its final state
                        // decides. Leaving it unchecked keeps the Online setting as it was.
                        if (stayOnline.IsChecked.Value)
                        {
                            ApplicationContext.Services.AppSettings.Online = true;
                        }
                        okAction();
                    }
                    else if (cancelAction != null)
                    {
                        cancelAction();
                    }
                }
            };

            goOnlineDialog.AppendUIElement(stayOnline);
            goOnlineDialog.Show(parentPage ?? CurrentPage());
        }

        public static IDialogPage CurrentPage()
        {
            Frame rootFrame = Application.Current.RootVisual as Frame;
            // Returns null when the frame's content does not implement IDialogPage.
            return rootFrame.Content as IDialogPage;
        }
    }
}

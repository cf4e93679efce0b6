/*
 * Builds and shows the two location error dialogs on a page and maps each dialog's close reason to
 * the caller's actions.
 */
using System;
using Drive.Common.Assets.i18n;
using Drive.FrameworkExtensions;

namespace Drive.Presenters
{
    public class LocationDialogPresenter
    {
        public static IDialog ShowAppLocationDisabledDialog(Action confirmAction, Action backAction, IDialogPage parentPage)
        {
            var dialog = new Dialog()
            {
                Message = StringResources.wp7_drive_location_appsetting_off_err,
                FirstButtonText = StringResources.wp7_drive_yes_btn_short,
                SecondButtonText = StringResources.wp7_drive_no_btn_short,
                CloseCallback = delegate(CloseReason closeReason)
                {
                    // A programmatic close runs neither action. The first button runs
                    // confirmAction, and any other user close, such as the second button, runs
                    // backAction.
                    if (closeReason != CloseReason.Programmatic)
                    {
                        if (closeReason == CloseReason.FirstButton)
                            confirmAction();
                        else
                            backAction();
                    }
                }
            };
            dialog.Show(parentPage, 0);

            return dialog;
        }

        public static IDialog ShowDeviceLocationDisabledDialog(Action action, IDialogPage parentPage)
        {
            var dialog = new Dialog()
            {
                Message = StringResources.wp7_drive_location_setting_off_err,
                FirstButtonText = StringResources.wp7_drive_ok_btn_short,
                CloseCallback = delegate(CloseReason closeReason)
                {
                    // Any close other than a programmatic one runs the action, whether it comes
                    // from the single button or another route.
                    if (closeReason != CloseReason.Programmatic)
                        action();
                }
            };
            dialog.Show(parentPage, 0);

            return dialog;
        }
    }
}

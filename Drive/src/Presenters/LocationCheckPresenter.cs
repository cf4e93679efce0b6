/*
 * Checks that location is on, first in the app's own setting and then in the device setting, and
 * shows the matching LocationDialogPresenter dialog on the page when one of them is off.
 */
using System;
using Drive.FrameworkExtensions;
using Drive.Services.Interfaces;

namespace Drive.Presenters
{
    public class LocationCheckPresenter
    {
        private ApplicationPage parentPage;
        private IPositioningService positioning;
        private IAppSettingsService appSettings;

        public LocationCheckPresenter(ApplicationPage page)
        {
            parentPage = page;
            positioning = ApplicationContext.Services.Positioning;
            appSettings = ApplicationContext.Services.AppSettings;
        }

        /// <summary>
        /// Shows at most one dialog per call, and the app setting is checked first.
        /// </summary>
        public void CheckLocation()
        {
            if (appSettings.LocationEnabled)
            {
                if (!positioning.DeviceLocationSettingEnabled)
                    ShowEnableDeviceLocationDialog();
            }
            else
            {
                ShowLocationUserSettingOffDialog();
            }
        }

        public void ShowEnableDeviceLocationDialog()
        {
            LocationDialogPresenter.ShowDeviceLocationDisabledDialog(() =>
            {
                // no action needed 
            },
            parentPage);

        }

        private void ShowLocationUserSettingOffDialog()
        {
            Action confirmAction = delegate()
            {
                // CheckLocation runs again only if the setting reads back as true, so the device
                // setting gets checked next.
                appSettings.LocationEnabled = true;

                if (appSettings.LocationEnabled)
                    CheckLocation();
            };

            Action backAction = delegate()
            {
                //no action needed 
            };

            LocationDialogPresenter.ShowAppLocationDisabledDialog(confirmAction, backAction, parentPage);
        }
    }
}

/*
 * Handles the share page's email and SMS buttons by composing a message about the parked car and
 * opening the matching phone compose task. Each click reloads the model from MyCarLocationStore,
 * so the message uses whatever was last saved, and nothing is opened when no model is stored.
 */
using System;
using System.Windows;
using Drive.Common.Assets.i18n;
using System.Globalization;
using Drive.Entities;
using Drive.FrameworkExtensions;
using Drive.Pages.Interfaces;
using Drive.Services;
using Microsoft.Phone.Tasks;

namespace Drive.Presenters.Pages
{
    public class MyCarLocationSharePagePresenter : ApplicationPagePresenter
    {
        #region Overrides of ApplicationPagePresenter

        public override void Setup(IPage page)
        {
            var myCarLocationSharePage = (IMyCarLocationSharePage) page;

            myCarLocationSharePage.ViaEmailClick += OnViaEmailClicked;
            myCarLocationSharePage.ViaSmsClick += OnViaSmsClicked;
        }

        private void OnViaEmailClicked(object sender, RoutedEventArgs e)
        {
            var message = GetMessage();
            if (message != null)
            {
                var protocolComposeTask = new EmailComposeTask
                                              {
                                                  Subject = StringResources.wp_drive_myCarLocation_share_mailsubject_a1n,
                                                  Body = message
                                              };
                protocolComposeTask.Show();
            }
        }

        private void OnViaSmsClicked(object sender, RoutedEventArgs e)
        {
            var message = GetMessage();
            if (message != null)
            {
                var protocolComposeTask = new SmsComposeTask {Body = message};
                protocolComposeTask.Show();
            }
        }

        /// <summary>
        /// Returns null when the store has no model, which both click handlers treat as a reason to
        /// do nothing.
        /// </summary>
        private string GetMessage()
        {
            string message = null;
            MyCarLocationModel model = GetCarLocationModel();
            if (model != null)
            {
                string address = model.CarAddress;
                var coordinate = model.CarLocation;
                var encodedLabel = Uri.EscapeDataString(StringResources.wp_drive_myCarLocation_yourCar_e1c);
                // The coordinates are written in invariant culture and the localized label is
                // escaped, so the link stays valid in any language. The stored address and the
                // link then fill the localized share text.
                string fallbackUrl = string.Format("http://here.com/l/{0},{1}/{2}",
                                                   coordinate.Latitude.ToString(CultureInfo.InvariantCulture),
                                                   coordinate.Longitude.ToString(CultureInfo.InvariantCulture),
                                                   encodedLabel);
                message = string.Format(StringResources.wp_drive_myCarLocation_share_text_e0r, address, fallbackUrl);
            }

            return message;
        }

        #endregion

        private MyCarLocationModel GetCarLocationModel()
        {
            var store = new MyCarLocationStore();
            return store.GetCarLocationModel();
        }
    }
}

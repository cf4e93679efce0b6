using Microsoft.Phone.Tasks;
using CydeNo.Services.Analytics;
using CydeNo.Services.Entities.Place;
using CydeNo.i18n;
using System;
using System.Collections.Generic;
using System.Windows;

namespace CydeNo.UIProcess.Commands
{
    // This command manages navigation to website
    public class NavigateWebsiteCommand : AnalyticsCommand
    {
        /// <summary>
        /// One browser task is created per command and reused by every Execute.
        /// </summary>
        private readonly WebBrowserTask task;
        private readonly Place place;

        public NavigateWebsiteCommand(Place place = null)
        {
            task = new WebBrowserTask();
            this.place = place;
        }

        public override void Execute(object parameter)
        {
            if (place != null)
            {
                var dictionary = new Dictionary<object, object>()
                {
                    { AnalyticsService.HACObjectKeys.Place, place }
                };
                Execute(parameter, dictionary);
            }
            var website = parameter as string;

            if (String.IsNullOrEmpty(website))
            {
                return;
            }

            if (!website.StartsWith("http://") && !website.StartsWith("https://"))
            {
                website = "http://" + website;
            }

            try
            {
                task.Uri = new Uri(website);
                task.Show();
            }
            catch (Exception)
            {
                MessageBox.Show(
                    LocalizedResourceStrings.PLACE_PIVOT_WRONG_URL_FORMAT_MESSAGE, LocalizedResourceStrings.PLACE_PIVOT_WRONG_URL_FORMAT_CAPTION,
                    MessageBoxButton.OK
                    );
            }
        }
    }
}

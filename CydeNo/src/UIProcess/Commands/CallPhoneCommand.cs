using Microsoft.Phone.Tasks;
using CydeNo.Services.Analytics;
using CydeNo.Services.Entities.Place;
using System;
using System.Collections.Generic;

namespace CydeNo.UIProcess.Commands
{
    // This command dials the phone number given as parameter
    public class CallPhoneCommand : AnalyticsCommand
    {
        private readonly Place place;

        public CallPhoneCommand(Place place = null)
        {
            this.place = place;
        }

        public override void Execute(object parameter)
        {
            // As with the website command, the call is logged whenever a place was given.
            if (place != null)
            {
                Execute(parameter, new Dictionary<object, object> { { AnalyticsService.HACObjectKeys.Place, place } });
            }

            var number = parameter as string;
            if (String.IsNullOrEmpty(number))
            {
                return;
            }

            new PhoneCallTask { PhoneNumber = number, DisplayName = place != null ? place.Title : null }.Show();
        }
    }
}

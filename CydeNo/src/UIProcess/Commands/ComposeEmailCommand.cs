using Microsoft.Phone.Tasks;
using CydeNo.Services.Analytics;
using CydeNo.Services.Entities.Place;
using System;
using System.Collections.Generic;

namespace CydeNo.UIProcess.Commands
{
    // This command opens a new e-mail to the address given as parameter
    public class ComposeEmailCommand : AnalyticsCommand
    {
        private readonly Place place;

        public ComposeEmailCommand(Place place = null)
        {
            this.place = place;
        }

        public override void Execute(object parameter)
        {
            if (place != null)
            {
                Execute(parameter, new Dictionary<object, object> { { AnalyticsService.HACObjectKeys.Place, place } });
            }

            var address = parameter as string;
            if (String.IsNullOrEmpty(address))
            {
                return;
            }

            new EmailComposeTask { To = address }.Show();
        }
    }
}

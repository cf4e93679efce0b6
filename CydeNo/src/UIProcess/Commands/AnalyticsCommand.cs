using System;
using System.Collections.Generic;
using CydeNo.Services;
using CydeNo.Services.Analytics;
using CydeNo.Services.Entities.Place;
using CydeNo.Services.Events;

namespace CydeNo.UIProcess.Commands
{
    /// <summary>
    /// Base implementation of commands which report their execution to the analytics service.
    /// </summary>
    public class AnalyticsCommand : BaseCommand
    {
        /// <summary>
        /// Occurs when the command execution goes so far the analytics command.
        /// </summary>
        public event EventHandler<AnalyticsEventArgs> Executed;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalyticsCommand"/> class.
        /// </summary>
        public AnalyticsCommand()
            :base()
        {
            // Each instance registers itself with the analytics service on construction, so every
            // subclass is registered too.
            AddCommandToService();
        }

        /// <summary>
        /// Determines the method to be called when this command is invoked.
        /// </summary>
        /// <param name="parameter">Data used by the command.</param>      
        public override void Execute(object parameter)
        {
            Execute(parameter, new Dictionary<object, object>());
        }

        /// <summary>
        /// Determines the method to be called when this command is invoked.
        /// </summary>
        /// <param name="parameter">Data used by the command.</param>
        /// <param name="customParams">The custom parameters to be sent to analytics service. For instance
        /// <see cref="AnalyticsService.HACObjectKeys.SearchResult"/> <see cref="SearchResult"/></param>
        public void Execute(object parameter, Dictionary<object, object> customParams)
        {
            // Without custom parameters nothing is reported, so a null argument never raises
            // Executed; the base Execute(object) passes an empty dictionary instead.
            if(customParams == null)
            {
                return;
            }

            if(Executed != null)
            {
                Executed(this, new AnalyticsEventArgs(customParams));
            }
        }

        private void AddCommandToService()
        {
            AnalyticsService.Current.AddCommand(this);
        }
    }
}

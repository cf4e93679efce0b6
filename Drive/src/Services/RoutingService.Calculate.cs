using System.Threading.Tasks;
using Drive.Utils;
using Nokia.CALTATO;

namespace Drive.Services
{
    public partial class RoutingService
    {
        /// <summary>
        /// Starts the timeout watchdog and the router on the plan; the task ends with the router's
        /// first report that is no longer in progress.
        /// </summary>
        /// <param name="routePlan">The route plan.</param>
        /// <returns>The final routing progress.</returns>
        private Task<IRoutingProgressArgs> DoCalculate(IRoutePlan routePlan)
        {
            timer.Start();
            return AsyncHelper.ExecuteAsync<IRouter, IRoutingProgressArgs>(
                e => !e.InProgress,
                () => router.Calculate(routePlan),
                handler => router.RoutingProgressChanged += handler,
                handler => router.RoutingProgressChanged -= handler);
        }
    }
}

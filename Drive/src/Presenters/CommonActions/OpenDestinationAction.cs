/*
 * Stores the chosen destination's position and the whole destination list in the shared
 * application model. It then navigates to the route planner, optionally asking it to force route
 * calculation.
 */
using System.Linq;
using Drive.Entities;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using Drive.FrameworkExtensions;
using Drive.Model;
using Drive.Services;
using Drive.Utils;

namespace Drive.Presenters.CommonActions
{
    public class OpenDestinationAction
    {
        public static void OpenDestination(Destination destination, bool forceRouteCalculation,
                                                        IEnumerable<Destination> destinations)
        {
            var index = 0;
            foreach (var d in destinations)
            {
                if (d == destination)
                {
                    break;
                }
                index++;
            }

            // The position is found by == comparison. When there is no match the loop runs to the
            // end, so index equals the count and is stored as -1. For [A, B, C], B gives 1 and D
            // gives -1.
            ApplicationModel.Instance.SelectedDestinationIndex = index < destinations.Count() ? index : -1;

            // Update the current destinations in any case.
            ApplicationModel.Instance.CurrentDestinations = destinations.ToArray();

            var parameters = new Dictionary<string, string>();
            if (forceRouteCalculation)
            {
                parameters["forceRouteCalculation"] = "true";
            }
            NavigationHelper.Navigate("/Pages/RoutePlannerPage.xaml", parameters);
        }
    }
}

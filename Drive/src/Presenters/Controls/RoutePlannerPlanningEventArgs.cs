/*
 * Event data carrying a route planner planning state, assigned through its settable property after
 * construction.
 */
namespace Drive.Presenters.Controls
{
    using System;

    public class RoutePlannerPlanningEventArgs : EventArgs
    {
        public RoutePlannerPlanningState PlanningState { get; set; }

        public RoutePlannerPlanningEventArgs()
        {
        }
    }
}

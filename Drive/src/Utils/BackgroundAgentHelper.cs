/*
 * Keeps a periodic background task named by AGENT_NAME scheduled only while MyRoute is enabled and
 * a commute tile exists, and removes it otherwise. Registration first removes any existing task,
 * and an InvalidOperationException from the scheduler also clears the commute tile.
 */
using System;
using System.Collections.Generic;
using Drive.Common.Assets.i18n;
using Drive.Common.Utils;
using Microsoft.Phone.Scheduler;

namespace Drive.Utils
{
    public static class BackgroundAgentHelper
    {
        private const string AGENT_NAME = "MyRouteAgent";

        public static void SetupBackgroundAgent()
        {
            if (ApplicationContext.Services.MyRouteAvailability.IsEnabled && MyRouteTileHelper.FindCommuteTile() != null)
            {
                RegisterBackgroundAgent();
            }
            else
            {
                UnregisterBackgroundAgent();
            }
        }

        public static bool IsBackgroundAgentRunning
        {
            get
            {
                var agent = ScheduledActionService.Find(AGENT_NAME);
                // True when a task with this name is scheduled, whether or not it is running right
                // now.
                return agent != null;
            }
        }

        private static void RegisterBackgroundAgent()
        {
            try
            {
                // Removing any earlier task with this name first lets Add register a fresh one
                // instead of colliding with it.
                UnregisterBackgroundAgent();

                var periodicTask = new PeriodicTask(AGENT_NAME)
                {
                    Description = StringResources.wp7_drive_mycommute_MenuEntry
                };

                ScheduledActionService.Add(periodicTask);
            }
            catch (InvalidOperationException)
            {
                // Only this failure clears the commute tile. The other two exceptions below leave
                // the tile alone and the task unregistered.
                MyRouteTileHelper.ClearCommuteTile();
            }
            catch (SchedulerServiceException)
            {
            }
            catch (ArgumentException)
            {
            }
        }

        private static void UnregisterBackgroundAgent()
        {
            var action = ScheduledActionService.Find(AGENT_NAME);
            if (action != null)
            {
                try
                {
                    ScheduledActionService.Remove(AGENT_NAME);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}

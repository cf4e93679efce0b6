/*
 * Carries progress for one monitored LiveSight component: which component it is and what state it
 * has reached. It does not derive from EventArgs, and both properties stay settable after
 * construction.
 */
using System.Windows;
using System.Device.Location;
using System.ComponentModel;
using CydeNo.OneWorld.AugmentedReality.Entities;
using CydeNo.OneWorld.AugmentedReality.Services;

namespace CydeNo.OneWorld.AugmentedReality.Events
{
    class ArConditionProgressArgs
    {
        public ArConditionProgressArgs(LiveSightMonitoredComponents component, MonitoredComponentState state)
        {
            Component = component;
            State = state;
        }

        public LiveSightMonitoredComponents Component
        {
            get;
            set;
        }

        public MonitoredComponentState State
        {
            get;
            set;
        }

    }
}

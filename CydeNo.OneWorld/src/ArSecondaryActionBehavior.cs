/*
 * Adds a live-sight button to a bubble's layout. The button shows only when it is allowed, the
 * bubble holds MyPositionInfoBubbleData with a non-empty title, motion sensing is supported, and
 * the location source reports Ready. Attaching places the button in a new column and hooks
 * bubble-data, title, location and status events, and each of these re-checks visibility.
 * Detaching unhooks the same handlers. A tap runs ArNavigationCommand.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Devices.Sensors;
using Microsoft.Phone.Maps.Services;

namespace CydeNo.OneWorld
{
    internal class ArSecondaryActionBehavior : SecondaryActionBehavior
    {
        private const string IconPath = "/CydeNo.OneWorld;component/Images/Buttons/live_sight_icon.png";
        private readonly SecondaryActionControl actionControl;
        private readonly ILocationSource locationSource;
        private ICommand navigationCommand;
        private bool isAllowed;

        public ArSecondaryActionBehavior(ILocationSource source)
        {
            locationSource = source;

            // Starts collapsed, so nothing shows until OnAttached computes IsActionVisible.
            actionControl = new SecondaryActionControl
                {
                    Visibility = Visibility.Collapsed,
                    IconUri = new Uri(IconPath, UriKind.Relative)
                };
        }

        public ICommand ArNavigationCommand
        {
            get
            {
                return navigationCommand;
            }
            set
            {
                this.navigationCommand = value;
            }
        }

        public bool IsAllowed
        {
            get
            {
                return isAllowed;
            }
            set
            {
                // Setting the same value does nothing. A real change re-checks visibility at once,
                // even before the behavior is attached.
                if (isAllowed == value)
                {
                    return;
                }

                isAllowed = value;
                UpdateActionVisibility();
            }
        }

        public bool IsActionVisible
        {
            get
            {
                // All five checks must pass. For example, allowed position data with a title is
                // still hidden while the location status is not Ready. The location source is read
                // here and in attach and detach, so the constructor's source must not be null.
                return IsAllowed
                    && BubbleData is MyPositionInfoBubbleData
                    && HasContent
                    && Motion.IsSupported
                    && locationSource.Status == LocationStatus.Ready;
            }
        }

        public bool HasContent
        {
            get
            {
                return BubbleData != null && !string.IsNullOrEmpty(BubbleData.Title);
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            actionControl.Visibility = IsActionVisible ? Visibility.Visible : Visibility.Collapsed;

            actionControl.SecondaryActionTap += OnSecondaryActionTap;

            Grid.SetColumn(actionControl, AddColumn());

            AssociatedObject.RootContent.Children.Add(actionControl);

            // Removing the handlers before adding them keeps a single subscription of each, even
            // if attach runs more than once.
            DataChanging -= OnDataChanging;
            DataChanged -= OnDataChanged;

            DataChanging += OnDataChanging;
            DataChanged += OnDataChanged;

            locationSource.LocationChanged += OnLocationChanged;
            locationSource.StatusChanged += OnStatusChanged;

            // The null arguments stand in for a data change. The call hooks the current data's
            // TitleChanged and refreshes visibility.
            OnDataChanged(null, null);
            
        }

        protected override void OnDetaching()
        {
            if (actionControl != null)
            {
                UpdateActionVisibility();
                actionControl.SecondaryActionTap -= OnSecondaryActionTap;

                // AssociatedObject may be null by now as well
                if (AssociatedObject != null)
                {
                    AssociatedObject.RootContent.Children.Remove(actionControl);
                }
            }

            DataChanging -= OnDataChanging;
            DataChanged -= OnDataChanged;

            locationSource.LocationChanged -= OnLocationChanged;
            locationSource.StatusChanged -= OnStatusChanged;

            // Unhooks TitleChanged from the current BubbleData, which balances the subscription
            // made in OnDataChanged.
            OnDataChanging(null, null);
            
            base.OnDetaching();
        }

        private void OnStatusChanged(object sender, LocationStatus status)
        {
            UpdateActionVisibility();
        }

        private void OnLocationChanged(object sender, System.Device.Location.GeoCoordinate coord)
        {
            UpdateActionVisibility();
        }

        private void OnBubbleDataTitleChanged(object sender, EventArgs e)
        {
            UpdateActionVisibility();
        }

        private void UpdateActionVisibility()
        {
            var actionIsVisible = IsActionVisible;
            // The control is only written when the computed state differs from what it shows.
            if (actionIsVisible && actionControl.Visibility == Visibility.Collapsed)
            {
                actionControl.Visibility = Visibility.Visible;
            }

            if (!actionIsVisible && actionControl.Visibility == Visibility.Visible)
            {
                actionControl.Visibility = Visibility.Collapsed;
            }
        }

        private void OnSecondaryActionTap(object sender, SecondaryActionTapEventArgs args)
        {
            // With no command set, a tap does nothing. The command always runs with a null
            // parameter.
            if (null != navigationCommand)
            {
                this.navigationCommand.Execute(null);
            }
        }

        private void OnDataChanging(object sender, EventArgs e)
        {
            // Takes whatever BubbleData holds at this moment, so that object's title changes no
            // longer drive visibility.
            var flippable = BubbleData;
            if (flippable != null)
            {
                flippable.TitleChanged -= OnBubbleDataTitleChanged;
            }
        }

        private void OnDataChanged(object sender, EventArgs e)
        {
            var flippable = BubbleData;

            if (flippable != null)
            {
                // Removing before adding prevents a double handler when this runs again for the
                // same data object, such as from attach and then a later data change.
                flippable.TitleChanged -= OnBubbleDataTitleChanged;
                flippable.TitleChanged += OnBubbleDataTitleChanged;
            }

            UpdateActionVisibility();
        }
    }
}

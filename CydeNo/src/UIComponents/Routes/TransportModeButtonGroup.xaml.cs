/*
 * Shows one toggle button per transport mode (walk, public transport, car) and keeps each button's
 * visibility, enabled state and check mark in step with dependency properties set by the host
 * page. Taps on the Grid around a button run ModeCommand with that button's CommandParameter, and
 * the control itself never changes SelectedMode on a tap. A button is checked only while
 * ShowSelectedState is above zero, either when SelectedMode changes or when ShowSelectedState
 * becomes positive. Every mode-to-button lookup goes through GetButtonForMode and the buttons
 * list, whose walk, public transport, car order CopySettings also relies on.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using CydeNo.UIComponents.Routes.RouteEngines;

namespace CydeNo.UIComponents.Routes
{
    public partial class TransportModeButtonGroup : UserControl
    {
        /// <summary>
        /// Null by default, and while it is unset a tap does nothing.
        /// </summary>
        public static readonly DependencyProperty ModeCommandProperty = DependencyProperty.Register("ModeCommand", typeof(ICommand), typeof(TransportModeButtonGroup), new PropertyMetadata(null));

        public ICommand ModeCommand
        {
            get { return (ICommand)GetValue(ModeCommandProperty); }
            set { SetValue(ModeCommandProperty, value); }
        }

        /// <summary>
        /// A change here checks the matching button, but only while ShowSelectedState is above
        /// zero. Setting the value the property already holds raises no change callback.
        /// </summary>
        public static readonly DependencyProperty SelectedModeProperty = DependencyProperty.Register("SelectedMode", typeof(RouteProvider.TransportMode), typeof(TransportModeButtonGroup), new PropertyMetadata(OnSelectedModeChanged));

        public RouteProvider.TransportMode SelectedMode
        {
            get { return (RouteProvider.TransportMode)GetValue(SelectedModeProperty); }
            set { SetValue(SelectedModeProperty, value); }
        }

        /// <summary>
        /// Acts as a flag: 0, the default, leaves check marks alone, and any positive value makes
        /// the current and later SelectedMode values check their button. For example, going from 0
        /// to 1 while SelectedMode is Car checks CarButton.
        /// </summary>
        public static readonly DependencyProperty ShowSelectedStateProperty = DependencyProperty.Register("ShowSelectedState", typeof(int), typeof(TransportModeButtonGroup), new PropertyMetadata(0, OnShowSelectedStateChanged));

        public int ShowSelectedState
        {
            get { return (int)GetValue(ShowSelectedStateProperty); }
            set { SetValue(ShowSelectedStateProperty, value); }
        }

        /// <summary>
        /// Each of the three enable flags defaults to true without firing its callback, so the
        /// buttons start as the XAML defines them. A later true shows and enables the mode's
        /// button, and false collapses, disables and unchecks it.
        /// </summary>
        public static readonly DependencyProperty CarEnabledProperty = DependencyProperty.Register("CarEnabled", typeof(bool), typeof(TransportModeButtonGroup), new PropertyMetadata(true, OnCarEnabledStatusChanged));

        public bool WalkEnabled
        {
            get { return (bool)GetValue(WalkEnabledProperty); }
            set { SetValue(WalkEnabledProperty, value); }
        }
        public static readonly DependencyProperty WalkEnabledProperty = DependencyProperty.Register("WalkEnabled", typeof(bool), typeof(TransportModeButtonGroup), new PropertyMetadata(true, OnWalkModeEnabledStatusChanged));

        public bool PtEnabled
        {
            get { return (bool)GetValue(PtEnabledProperty); }
            set { SetValue(PtEnabledProperty, value); }
        }
        public static readonly DependencyProperty PtEnabledProperty = DependencyProperty.Register("PtEnabled", typeof(bool), typeof(TransportModeButtonGroup), new PropertyMetadata(true, OnPtEnabledStatusChanged));

        public bool CarEnabled
        {
            get { return (bool)GetValue(CarEnabledProperty); }
            set { SetValue(CarEnabledProperty, value); }
        }


        /// <summary>
        /// Held in the fixed order walk, public transport, car. GetModeButtonIndex and the pairwise
        /// copy in CopySettings depend on this order.
        /// </summary>
        private readonly List<IconRadioButton> buttons;

        public TransportModeButtonGroup()
        {
            InitializeComponent();
            // Bindings inside LayoutRoot resolve against this control's own properties rather than
            // against the host's DataContext.
            this.LayoutRoot.DataContext = this;

            buttons = new List<IconRadioButton> { PedestrianButton, PublicTransportButton, CarButton };

            // Applies a selection already present at construction. Later changes arrive through
            // the property callbacks.
            if (ShowSelectedState > 0)
            {
                UpdateButtons(SelectedMode);
            }

            // event handlers
            foreach (var button in buttons)
            {
                ((Grid)button.Parent).Tap += OnTransportModeButtonTapped;
            }
        }

        /// <summary>
        /// Applies one route result to one mode. With a route, the button is shown and enabled, and
        /// if the mode is the current one it becomes SelectedMode so the selection callback can
        /// check it. Without a route, the button is hidden. For example, (true, Pt, Pt) enables
        /// PublicTransportButton and sets SelectedMode to Pt.
        /// </summary>
        public void SetButtonStatus(bool hasRoute, RouteProvider.TransportMode mode, RouteProvider.TransportMode currentMode)
        {
            if (hasRoute)
            {
                EnableButton(mode);
                if (mode == currentMode)
                {
                    SelectedMode = mode;
                }
            }
            else
            {
                DisableButton(mode);
            }
        }

        public void DisableButton(RouteProvider.TransportMode mode)
        {
            var buttonIndex = GetModeButtonIndex(mode);

            if (buttonIndex > -1)
            {
                // Skips a button that is already disabled and collapsed. Otherwise the button is
                // also unchecked, so a hidden button never stays selected.
                if (buttons[buttonIndex].IsEnabled || buttons[buttonIndex].Visibility == Visibility.Visible)
                {
                    buttons[buttonIndex].IsEnabled = false;
                    buttons[buttonIndex].IsChecked = false;
                    buttons[buttonIndex].Visibility = Visibility.Collapsed;
                }
            }
        }

        public void EnableButton(RouteProvider.TransportMode mode)
        {
            var buttonIndex = GetModeButtonIndex(mode);

            if (buttonIndex > -1)
            {
                // Restores visibility and enabled state only and leaves the check mark as it is.
                if (!buttons[buttonIndex].IsEnabled || buttons[buttonIndex].Visibility == Visibility.Collapsed)
                {
                    buttons[buttonIndex].IsEnabled = true;
                    buttons[buttonIndex].Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Unlike EnableButton, this touches every button without checking its current state and
        /// leaves check marks unchanged.
        /// </summary>
        public void EnableButtons()
        {
            foreach(IconRadioButton element in buttons)
            {
                element.IsEnabled = true;
                element.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Clears check marks only, and SelectedMode keeps its value. Setting that same mode again
        /// therefore fires no callback and does not re-check the button.
        /// </summary>
        public void ClearButtons()
        {
            foreach(IconRadioButton element in buttons)
            {
                element.IsChecked = false;
            }
        }
        /// <summary>
        /// Copies visibility and enabled state index by index but not check marks. The loop stops
        /// at the shorter list, and a null source or source list leaves this group unchanged.
        /// </summary>
        public void CopySettings(TransportModeButtonGroup toCopy)
        {
            if(toCopy == null || toCopy.buttons == null) return;
            for(int i = 0; i < buttons.Count && i < toCopy.buttons.Count; i++)
            {
                buttons[i].Visibility = toCopy.buttons[i].Visibility;
                buttons[i].IsEnabled = toCopy.buttons[i].IsEnabled;
            }
        }

        private static void OnShowSelectedStateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var sk = sender as TransportModeButtonGroup;

            if (sk != null && (int)args.NewValue > 0)
            {
                sk.UpdateButtons(sk.SelectedMode);
            }
        }
        private static void OnSelectedModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var sk = sender as TransportModeButtonGroup;

            // The type test guards the unboxing cast below.
            if (sk != null && sk.ShowSelectedState > 0 && args.NewValue is RouteProvider.TransportMode)
            {
                sk.UpdateButtons((RouteProvider.TransportMode)args.NewValue);
            }
        }

        private static void OnCarEnabledStatusChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            OnModeEnabledStatusChanged(sender, args, RouteProvider.TransportMode.Car);
        }

        private static void OnPtEnabledStatusChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            OnModeEnabledStatusChanged(sender, args, RouteProvider.TransportMode.Pt);
        }

        private static void OnWalkModeEnabledStatusChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            OnModeEnabledStatusChanged(sender, args, RouteProvider.TransportMode.Walk);
        }

        private static void OnModeEnabledStatusChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args, RouteProvider.TransportMode mode)
        {
            var sk = sender as TransportModeButtonGroup;

            if (sk == null)
                return;

            // Any value other than a boxed true, including null, counts as disabled.
            if (args.NewValue is bool && (bool) args.NewValue)
            {
                sk.EnableButton(mode);
            }
            else
            {
                sk.DisableButton(mode);
            }
        }

        /// <summary>
        /// The sender is the Grid wrapping a button. Its first child must be the IconRadioButton
        /// whose CommandParameter is passed to the command; otherwise the tap is ignored.
        /// </summary>
        private void OnTransportModeButtonTapped(object sender, GestureEventArgs e)
        {
            var grid = sender as Grid;

            if (grid == null || grid.Children == null || grid.Children.Count <= 0)
                return;

            var toggleButton = grid.Children[0] as IconRadioButton;

            if (toggleButton != null && ModeCommand != null)
            {
                ModeCommand.Execute(toggleButton.CommandParameter);
            }
        }

        private void UpdateButtons(RouteProvider.TransportMode mode)
        {
            var buttonIndex = GetModeButtonIndex(mode);

            if (buttonIndex > -1)
            {
                // Sets only the matching button and unchecks none of the others here. A mode with
                // no button gives index -1, and nothing changes.
                buttons[buttonIndex].IsChecked = true;
            }
        }

        /// <summary>
        /// Any mode other than Walk, Pt or Car returns null.
        /// </summary>
        private IconRadioButton GetButtonForMode(RouteProvider.TransportMode mode)
        {
            if (mode == RouteProvider.TransportMode.Walk)
            {
                return PedestrianButton;
            }
            if (mode == RouteProvider.TransportMode.Pt)
            {
                return PublicTransportButton;
            }
            if (mode == RouteProvider.TransportMode.Car)
            {
                return CarButton;
            }
            return null;
        }

        /// <summary>
        /// For example, Pt maps to PublicTransportButton at index 1 in buttons. An unmapped mode
        /// yields -1, which every caller treats as a no-op.
        /// </summary>
        private int GetModeButtonIndex(RouteProvider.TransportMode mode)
        {
            var button = GetButtonForMode(mode);

            if (button != null)
            {
                return buttons.IndexOf(button);
            }

            return -1;
        }
    }
}

/*
 * A user control that shows a scroll indicator for a list of items, exposing range, position,
 * viewport size and visibility as bindable dependency properties. The XAML inside LayoutRoot binds
 * to these properties on the control itself. Callers report the scroll position through
 * SetValue(double), which also makes the bar visible. Changes to IsVisible are turned into
 * VisualStateManager transitions between the "VisibleScroll" and "HiddenScroll" states.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CydeNo.OneWorld.AugmentedReality.Controls
{
    internal partial class ArItemsScrollBar : UserControl
    {
        /// <summary>
        /// The default range is 0 to 100, with Value and ViewportSize both starting at 0.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(ArItemsScrollBar), new PropertyMetadata((double)100));
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(ArItemsScrollBar), new PropertyMetadata((double)0));
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(ArItemsScrollBar), new PropertyMetadata((double)0));
        public static readonly DependencyProperty ViewportSizeProperty = DependencyProperty.Register("ViewportSize", typeof(double), typeof(ArItemsScrollBar), new PropertyMetadata((double)0));
        /// <summary>
        /// The control starts hidden (false), and each change runs OnIsVisibleChanged to switch the
        /// visual state.
        /// </summary>
        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register("IsVisible", typeof(bool), typeof(ArItemsScrollBar), new PropertyMetadata(false, new PropertyChangedCallback(OnIsVisibleChanged)));

        public ArItemsScrollBar()
        {
            this.InitializeComponent();
            // Making the control its own data context lets the template's bindings reach Maximum,
            // Value and the other properties without naming an element.
            this.LayoutRoot.DataContext = this;
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double ViewportSize
        {
            get { return (double)GetValue(ViewportSizeProperty); }
            set { SetValue(ViewportSizeProperty, value); }
        }

        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        /// <summary>
        /// Rounds to five decimals before storing, so 0.1234567 is stored as 0.12346. The first
        /// reported position also shows the bar. Setting the Value property directly does neither.
        /// </summary>
        public void SetValue(double value)
        {
            SetValue(ValueProperty, Math.Round(value, 5));

            if(!IsVisible)
            {
                IsVisible = true;
            }
        }

        /// <summary>
        /// The transition is animated (true). The callback runs only when the value actually
        /// changes.
        /// </summary>
        private static void OnIsVisibleChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ArItemsScrollBar scrollBar = (ArItemsScrollBar)sender;
            if ((bool)args.NewValue)
            {
                VisualStateManager.GoToState(scrollBar, "VisibleScroll", true);
            }
            else
            {
                VisualStateManager.GoToState(scrollBar, "HiddenScroll", true);
            }
        }
    }
}

namespace Drive.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Base class for icon tappable buttons.
    /// A press on the icon part (left 138px) switches to the IconPressed state,
    /// a press on the remaining description part switches to the DescriptionPressed state,
    /// and the Unpressed state is restored when the manipulation completes.
    /// A tap on the icon part raises IconTap, a tap on the description part raises DescriptionTap.
    /// </summary>
    public class IconTappableButtonBase : Button
    {
        /// <summary>
        /// Width in pixels of the icon zone measured from the button's left edge; x values at or
        /// beyond it count as the description.
        /// </summary>
        private const int ICON_TAPPABLE_WIDTH = 138;

        public event EventHandler<GestureEventArgs> IconTap;
        public event EventHandler<GestureEventArgs> DescriptionTap;

        public IconTappableButtonBase()
        {
            // Tap decides which event fires, while manipulation events only drive the pressed
            // visuals.
            Tap += OnTap;
            ManipulationStarted += OnManipulationStarted;
            ManipulationDelta += OnManipulationDelta;
            ManipulationCompleted += OnManipulationCompleted;
        }

        private void OnTap(object sender, GestureEventArgs e)
        {
            double pressPoint = e.GetPosition(this).X;

            if (pressPoint >= ICON_TAPPABLE_WIDTH)
            {
                if (DescriptionTap != null)
                {
                    DescriptionTap(this, e);
                }
            }
            else if (IconTap != null)
            {
                IconTap(this, e);
            }
        }

        private void OnManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            // The origin is relative to the manipulation container, so it is converted into this
            // button's coordinates before the zone test.
            Point pressPoint = e.ManipulationContainer.TransformToVisual(this).Transform(e.ManipulationOrigin);
            UpdatePressedState(pressPoint);
        }

        private void OnManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            Point pressPoint = e.ManipulationContainer.TransformToVisual(this).Transform(e.ManipulationOrigin);
            // Re-evaluated on every move, so dragging across the boundary switches the pressed
            // state between the two zones.
            UpdatePressedState(pressPoint);
        }

        private void OnManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            SetUnpressedState();
        }

        private void UpdatePressedState(Point pressPoint)
        {
            if (pressPoint.X >= ICON_TAPPABLE_WIDTH)
            {
                VisualStateManager.GoToState(this, "DescriptionPressed", false);
            }
            else
            {
                VisualStateManager.GoToState(this, "IconPressed", false);
            }
        }

        private void SetUnpressedState()
        {
            VisualStateManager.GoToState(this, "Unpressed", false);
        }
    }
}

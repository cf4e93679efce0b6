namespace Drive.Controls.Toolkit
{
    using System.Windows;

    /// <summary>
    /// Swivels the target element in or out around its horizontal axis.
    /// </summary>
    public class SwivelTransition : TransitionElement
    {
        /// <summary>
        /// Identifies the Mode dependency property.
        /// </summary>
        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register("Mode", typeof(SwivelTransitionMode), typeof(SwivelTransition), null);

        /// <summary>
        /// Gets or sets the transition mode to apply.
        /// </summary>
        public SwivelTransitionMode Mode
        {
            get { return (SwivelTransitionMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        public override ITransition GetTransition(UIElement element)
        {
            return Transitions.Swivel(element, Mode);
        }
    }
}

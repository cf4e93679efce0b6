namespace Drive.Controls.Toolkit
{
    using System.Windows;
    using System.Windows.Media.Animation;
    using Microsoft.Phone.Controls;

    /// <summary>
    /// Slides the target element into position.
    /// </summary>
    public class SlideTransition : TransitionElement
    {
        /// <summary>
        /// Identifies the Mode dependency property.
        /// </summary>
        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register("Mode", typeof(SlideTransitionMode), typeof(SlideTransition), null);

        /// <summary>
        /// Gets or sets the transition mode to apply.
        /// </summary>
        /// <value>The transition mode to apply.</value>
        public SlideTransitionMode Mode
        {
            get { return (SlideTransitionMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        /// <summary>
        /// Gets an instance of the transition to be used by Animator.
        /// </summary>
        /// <param name="element">The element to animate.</param>
        /// <returns>The transition to use.</returns>
        public override ITransition GetTransition(UIElement element)
        {
            // Mode is read each time a transition is requested. Changing it affects only
            // transitions created afterwards, not one already returned.
            return Transitions.Slide(element, Mode);
        }
    }
}

namespace Drive.Controls.Toolkit
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Builds the storyboards of the transitions: a slide moves the element by a set distance while
    /// it fades, a swivel turns it around its horizontal axis.
    /// </summary>
    public static class Transitions
    {
        private static readonly Duration SlideDuration = new Duration(TimeSpan.FromMilliseconds(350));
        private static readonly Duration SwivelDuration = new Duration(TimeSpan.FromMilliseconds(300));
        private const double SlideDistance = 150;
        private const double SwivelAngle = 60;

        public static ITransition Slide(UIElement element, SlideTransitionMode mode)
        {
            bool fadeIn = mode == SlideTransitionMode.SlideUpFadeIn || mode == SlideTransitionMode.SlideDownFadeIn ||
                          mode == SlideTransitionMode.SlideLeftFadeIn || mode == SlideTransitionMode.SlideRightFadeIn;
            bool vertical = mode <= SlideTransitionMode.SlideDownFadeOut;
            // Up and left move towards negative offsets: an "in" starts below/right and ends at 0.
            bool towardsNegative = mode == SlideTransitionMode.SlideUpFadeIn || mode == SlideTransitionMode.SlideUpFadeOut ||
                                   mode == SlideTransitionMode.SlideLeftFadeIn || mode == SlideTransitionMode.SlideLeftFadeOut;
            double offset = towardsNegative ? -SlideDistance : SlideDistance;

            var translate = new TranslateTransform();
            element.RenderTransform = translate;
            var storyboard = new Storyboard();
            storyboard.Children.Add(Animate(translate, vertical ? TranslateTransform.YProperty : TranslateTransform.XProperty,
                fadeIn ? -offset : 0, fadeIn ? 0 : offset, SlideDuration));
            storyboard.Children.Add(Animate(element, UIElement.OpacityProperty, fadeIn ? 0 : 1, fadeIn ? 1 : 0, SlideDuration));
            return new Transition(storyboard);
        }

        public static ITransition Swivel(UIElement element, SwivelTransitionMode mode)
        {
            bool swivelIn = mode == SwivelTransitionMode.FullScreenIn || mode == SwivelTransitionMode.ForwardIn || mode == SwivelTransitionMode.BackwardIn;
            bool backward = mode == SwivelTransitionMode.BackwardIn || mode == SwivelTransitionMode.BackwardOut;
            double angle = backward ? -SwivelAngle : SwivelAngle;

            var projection = new PlaneProjection();
            element.Projection = projection;
            var storyboard = new Storyboard();
            storyboard.Children.Add(Animate(projection, PlaneProjection.RotationXProperty, swivelIn ? -angle : 0, swivelIn ? 0 : angle, SwivelDuration));
            return new Transition(storyboard);
        }

        private static DoubleAnimation Animate(DependencyObject target, DependencyProperty property, double from, double to, Duration duration)
        {
            var animation = new DoubleAnimation { From = from, To = to, Duration = duration };
            Storyboard.SetTarget(animation, target);
            Storyboard.SetTargetProperty(animation, new PropertyPath(property));
            return animation;
        }
    }
}

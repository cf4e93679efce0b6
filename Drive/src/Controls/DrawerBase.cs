/*
 * Slides a stack panel up and down through a translate transform, by a share of the height that
 * TopControl reports. Drag sets the offset at once. InitializeDragAnimation fills DragAnimation,
 * which is already bound to the transform's Y, for a caller's storyboard to run, and
 * DragAnimationDone keeps the offset that was reached.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Drive.Controls.Interfaces;

namespace Drive.Controls
{
    public class DrawerBase : StackPanel, IDragObserver
    {
        public IDrawerTopControl TopControl { private get; set; }
        private TranslateTransform transform;
        private DoubleAnimation moveAnimation;

        public DoubleAnimation DragAnimation { get { return moveAnimation; } }

        public DrawerBase()
        {
            transform = new TranslateTransform();
            RenderTransform = transform;

            moveAnimation = new DoubleAnimation();
            Storyboard.SetTarget(moveAnimation, transform);
            Storyboard.SetTargetProperty(moveAnimation, new PropertyPath(TranslateTransform.YProperty));
        }

        public void Drag(double proportion)
        {
            // Proportion 0 leaves the panel in place and 1 lifts it by the full top height; with
            // height 100, 0.5 gives Y = -50.
            transform.Y = proportion * -GetTopControlHeight();
        }

        public void InitializeDragAnimation(double proportion, double duration, IEasingFunction easingFunction)
        {
            moveAnimation.To = proportion * -GetTopControlHeight();
            moveAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(duration));
            moveAnimation.EasingFunction = easingFunction;
        }

        public void DragAnimationDone()
        {
            // Reading Y returns the animated value, and writing it back stores that value locally,
            // so the panel stays put once the animation stops.
            transform.Y = transform.Y;
        }

        private double GetTopControlHeight()
        {
            if (TopControl == null) return 0;
            return TopControl.ControlHeight;
        }
    }
}

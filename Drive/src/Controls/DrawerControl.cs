using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Drive.Controls.Interfaces;

namespace Drive.Controls
{
    /// <summary>
    /// A panel that the drawer menu moves up and down with it: each drawer control says where it stands
    /// (GetTargetOffset) for a drawer state and page; it is moved by its vertical translation.
    /// </summary>
    public abstract class DrawerControl : UserControl, IDrawerControl
    {
        private DoubleAnimation animation;

        public double PanelTargetOffset { get; set; }

        public double TopControlHeight { get; set; }

        public double PageHeight { get; set; }

        /// <summary>
        /// Moves the control's translation; the drawer menu puts it in its storyboard.
        /// </summary>
        public DoubleAnimation Animation
        {
            get
            {
                if (animation == null)
                {
                    animation = new DoubleAnimation();
                    Storyboard.SetTarget(animation, Transform);
                    Storyboard.SetTargetProperty(animation, new PropertyPath(TranslateTransform.YProperty));
                }
                return animation;
            }
        }

        private TranslateTransform Transform
        {
            get
            {
                var transform = RenderTransform as TranslateTransform;
                if (transform == null)
                {
                    transform = new TranslateTransform();
                    RenderTransform = transform;
                }
                return transform;
            }
        }

        /// <summary>
        /// The vertical offset of the control in the given drawer state and page.
        /// </summary>
        protected abstract double GetTargetOffset(DrawerMenuState nextState, uint nextPageNumber);

        public void InitializeAnimation(DrawerMenuState nextState, uint nextPageNumber, double duration, IEasingFunction easignFunction)
        {
            Animation.To = GetTargetOffset(nextState, nextPageNumber);
            Animation.Duration = new Duration(TimeSpan.FromMilliseconds(duration));
            Animation.EasingFunction = easignFunction;
        }

        public void Move(DrawerMenuState nextState, uint nextPageNumber)
        {
            Transform.Y = GetTargetOffset(nextState, nextPageNumber);
        }

        public bool NeedsMove(DrawerMenuState state, uint pageNumber)
        {
            return Transform.Y != GetTargetOffset(state, pageNumber);
        }

        public void Move(double delta)
        {
            Transform.Y += delta;
        }

        /// <summary>
        /// Keeps where the animation left the control as its own value.
        /// </summary>
        public void AnimationDone()
        {
            Transform.Y = Transform.Y;
        }
    }
}

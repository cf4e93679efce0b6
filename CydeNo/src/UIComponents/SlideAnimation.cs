// <summary>Class to define basic animations.</summary>

namespace CydeNo.UIComponents
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Class that defines the directions that SlideAnimations can go
    /// </summary>
    public abstract class SlideAnimation
    {
        /// <summary>
        ///  A static instance of the RightLeft direction
        /// </summary>
        private static readonly RightLeftSlideDirection RightLeftDirection = new RightLeftSlideDirection();

        /// <summary>
        /// A static instance of the LeftRight direction
        /// </summary>
        private static readonly LeftRightSlideDirection LeftRightDirection = new LeftRightSlideDirection();
       
        /// <summary>
        /// A static instance of the TopDown direction
        /// </summary>
        private static readonly TopDownSlideDirection TopDownDirection = new TopDownSlideDirection();
        
        /// <summary>
        /// A static instance of the BottomUp direction
        /// </summary>
        private static readonly BottomUpSlideDirection BottomUpDirection = new BottomUpSlideDirection();

        /// <summary>
        /// Gets the Right-to-Left variant of the SlideAnimation Direction
        /// </summary>
        public static SlideAnimation RightLeft
        {
            get
            {
                // The four directions are shared, stateless instances. Each GetSlideAnimation call
                // builds a fresh Storyboard, so one instance can serve any number of elements.
                return RightLeftDirection;
            }
        }

        /// <summary>
        /// Gets the Left-to-Right variant of the SlideAnimation Direction
        /// </summary>
        public static SlideAnimation LeftRight
        {
            get
            {
                return LeftRightDirection;
            }
        }

        /// <summary>
        /// Gets the Top-to-Bottom variant of the SlideAnimation Direction
        /// </summary>
        public static SlideAnimation TopDown
        {
            get
            {
                return TopDownDirection;
            }
        }

        /// <summary>
        /// Gets the Bottom-to-Top variant of the SlideAnimation Direction
        /// </summary>
        public static SlideAnimation BottomUp
        {
            get
            {
                return BottomUpDirection;
            }
        }

        /// <summary>
        /// Gets the Properties Path for the animation
        /// </summary>
        protected abstract string AnimationPropertyPath
        {
            // Must name a TranslateTransform property. GetSlideAnimation makes sure
            // RenderTransform is a TranslateTransform before it targets this path.
            get;
        }

        /// <summary>
        /// Gets the Dimension that the animation will take place in
        /// </summary>
        protected abstract DependencyProperty DimensionProperty
        {
            // The element's size in this property becomes the slide distance when no explicit
            // range is passed.
            get;
        }

        /// <summary>
        /// The enumeration that stores the possible Directions for the sliding animations.
        /// </summary>
        public enum Direction
        {
            /// <summary>
            /// The None setting
            /// </summary>
            None,
            
            /// <summary>
            /// The up setting
            /// </summary>
            Up,
            
            /// <summary>
            /// The down setting
            /// </summary>
            Down,
            
            /// <summary>
            /// The left setting
            /// </summary>
            Left,
            
            /// <summary>
            /// The right setting
            /// </summary>
            Right
        }
        
        /// <summary>
        /// Gets the starting value to the animation.
        /// </summary>
        /// <param name="range">The range to consider valid for animations on this element.</param>
        /// <returns>The start of the animation for <see cref="AnimationPropertyPath"/></returns>
        protected abstract double GetStart(double range);
        
        /// <summary>
        /// Gets the final value for the animation.
        /// </summary>
        /// <param name="range">The range to consider valid for animations on this element.</param>
        /// <returns>The en of the animation for <see cref="AnimationPropertyPath"/></returns>
        protected abstract double GetEnd(double range);

        /// <summary>
        /// Gets the slide animation using the elements size in the slide-direction as the range.
        /// </summary>
        /// <param name="element">The element we wish to animate.</param>
        /// <param name="resourceTimingKey">The name of the resource to look up the duration of the animation in.</param>
        /// <param name="reverse">True if this should be a fade-out, false if it should be a fade-in</param>
        /// <returns>The storyboard that handles the requested animation.</returns>
        public Storyboard GetSlideAnimation(FrameworkElement element, string resourceTimingKey, bool reverse)
        {
            // The resource must hold a boxed double of milliseconds; unboxing an int or a string
            // resource throws InvalidCastException. Example: 300.0 gives a 0.3-second slide.
            TimeSpan duration = TimeSpan.FromMilliseconds((double)Application.Current.Resources[resourceTimingKey]);
            
            // ActualWidth and ActualHeight stay 0 until the element has been laid out. Called
            // before layout, the animation runs from 0 to 0 and nothing moves.
            return this.GetSlideAnimation(element, duration, (double)element.GetValue(this.DimensionProperty), reverse);
        }

        /// <summary>
        /// Gets the slide animation using the elements size in the slide-direction as the range.
        /// </summary>
        /// <param name="element">The element we wish to animate.</param>
        /// <param name="duration">The requested duration of this animation.</param>
        /// <param name="reverse">True if this should be a fade-out, false if it should be a fade-in</param>
        /// <returns>The storyboard that handles the requested animation.</returns>
        public Storyboard GetSlideAnimation(FrameworkElement element, TimeSpan duration, bool reverse)
        {
            // The range follows the element's current size; pass an explicit range for a shorter
            // or longer slide.
            return this.GetSlideAnimation(element, duration, (double)element.GetValue(this.DimensionProperty), reverse);
        }

        /// <summary>
        /// Gets the slide animation with a specific resource as the search key for the duration
        /// </summary>
        /// <param name="element">The element we wish to animate.</param>
        /// <param name="resourceTimingKey">The name of the resource to look up the duration of the animation in.</param>
        /// <param name="range">The range to consider valid for animations on this element.</param>
        /// <param name="reverse">True if this should be a fade-out, false if it should be a fade-in</param>
        /// <returns>The storyboard that handles the requested animation.</returns>
        public Storyboard GetSlideAnimation(FrameworkElement element, string resourceTimingKey, double range, bool reverse)
        {
            // The same boxed-double rule applies to the duration resource here.
            TimeSpan duration = TimeSpan.FromMilliseconds((double)Application.Current.Resources[resourceTimingKey]);
            return this.GetSlideAnimation(element, duration, range, reverse);
        }

        /// <summary>
        /// Gets the slide animation with a specific resource as the search key for the duration
        /// </summary>
        /// <param name="element">The element we wish to animate.</param>
        /// <param name="duration">The requested duration of this animation.</param>
        /// <param name="range">The range to consider valid for animations on this element.</param>
        /// <param name="reverse">True if this should be a fade-out, false if it should be a fade-in</param>
        /// <returns>The storyboard that handles the requested animation.</returns>
        public Storyboard GetSlideAnimation(FrameworkElement element, TimeSpan duration, double range, bool reverse)
        {
            // Any other transform, including a TransformGroup, is replaced and lost. The property
            // path targets TranslateTransform directly and cannot resolve against anything else.
            if (element.RenderTransform == null || !(element.RenderTransform is TranslateTransform))
            {
                element.RenderTransform = new TranslateTransform();
            }

            Storyboard animation = new Storyboard();
            // Forward runs from the direction's offset to 0, sliding into place. Reverse swaps
            // From and To, sliding from 0 back out to the offset. Example: RightLeft on a 480-wide
            // element moves X from 480 to 0, and reversed from 0 to 480.
            DoubleAnimation doubleAnimation = new DoubleAnimation
            {
                From = reverse ? this.GetEnd(range) : this.GetStart(range),
                To = reverse ? this.GetStart(range) : this.GetEnd(range),
                Duration = duration
            };

            animation.Children.Add(doubleAnimation);

            // Target and property are set on the Storyboard, and its only child, the
            // DoubleAnimation, inherits both.
            Storyboard.SetTargetProperty(animation, new PropertyPath(this.AnimationPropertyPath));
            Storyboard.SetTarget(animation, element);

            // Returned unstarted; the caller must call Begin. Under the default HoldEnd fill
            // behavior the final value stays after completion, so a reversed slide leaves the
            // element offset until the transform is reset or the storyboard is stopped.
            return animation;
        }

        /// <summary>
        /// The Right - Left Direction
        /// </summary>
        private class RightLeftSlideDirection : SlideAnimation
        {
            /// <summary>
            /// Gets the dimension we're sliding in (use width)
            /// </summary>
            protected override DependencyProperty DimensionProperty
            {
                get
                {
                    // The slide distance is the element's laid-out width.
                    return FrameworkElement.ActualWidthProperty;
                }
            }

            /// <summary>
            /// Gets the path of the Animation.
            /// </summary>
            protected override string AnimationPropertyPath
            {
                get
                {
                    return "(UIElement.RenderTransform).(TranslateTransform.X)";
                }
            }

            /// <summary>
            /// Gets the starting value to the animation.
            /// </summary>
            /// <param name="range">The range to consider valid for animations on this element.</param>
            /// <returns>The start of the animation for <see cref="SlideAnimation.AnimationPropertyPath"/></returns>
            protected override double GetStart(double range)
            {
                // Starts one full width to the right (positive X), so the element enters moving
                // leftwards.
                return range;
            }

            /// <summary>
            /// Gets the final value for the animation.
            /// </summary>
            /// <param name="range">The range to consider valid for animations on this element.</param>
            /// <returns>The en of the animation for <see cref="SlideAnimation.AnimationPropertyPath"/></returns>
            protected override double GetEnd(double range)
            {
                // Every direction ends at 0, the element's laid-out position.
                return 0.0;
            }
        }

        /// <summary>
        /// The left-Right direction.
        /// </summary>
        private class LeftRightSlideDirection : SlideAnimation
        {
            /// <summary>
            /// Gets the dimension we're sliding in (use width)
            /// </summary>
            protected override DependencyProperty DimensionProperty
            {
                get
                {
                    return FrameworkElement.ActualWidthProperty;
                }
            }

            /// <summary>
            /// Gets the path of the Animation.
            /// </summary>
            protected override string AnimationPropertyPath
            {
                get
                {
                    return "(UIElement.RenderTransform).(TranslateTransform.X)";
                }
            }

            /// <summary>
            /// Gets the starting value to the animation.
            /// </summary>
            /// <param name="range">The range to consider valid for animations on this element.</param>
            /// <returns>The start of the animation for <see cref="SlideAnimation.AnimationPropertyPath"/></returns>
            protected override double GetStart(double range)
            {
                // Starts one full width to the left (negative X), so the element enters moving
                // rightwards.
                return -range;
            }

            /// <summary>
            /// Gets the final value for the animation.
            /// </summary>
            /// <param name="range">The range to consider valid for animations on this element.</param>
            /// <returns>The en of the animation for <see cref="SlideAnimation.AnimationPropertyPath"/></returns>
            protected override double GetEnd(double range)
            {
                return 0.0;
            }
        }

        /// <summary>
        /// The Bottom-Up Direction
        /// </summary>
        private class BottomUpSlideDirection : SlideAnimation
        {
            /// <summary>
            /// Gets the dimension we're sliding in (use height)
            /// </summary>
            protected override DependencyProperty DimensionProperty
            {
                get
                {
                    // The slide distance is the element's laid-out height.
                    return FrameworkElement.ActualHeightProperty;
                }
            }

            /// <summary>
            /// Gets the path of the Animation.
            /// </summary>
            protected override string AnimationPropertyPath
            {
                get
                {
                    return "(UIElement.RenderTransform).(TranslateTransform.Y)";
                }
            }

            /// <summary>
            /// Gets the starting value to the animation.
            /// </summary>
            /// <param name="range">The range to consider valid for animations on this element.</param>
            /// <returns>The start of the animation for <see cref="SlideAnimation.AnimationPropertyPath"/></returns>
            protected override double GetStart(double range)
            {
                // Starts one full height below (positive Y points down), so the element enters
                // moving upwards.
                return range;
            }

            /// <summary>
            /// Gets the final value for the animation.
            /// </summary>
            /// <param name="range">The range to consider valid for animations on this element.</param>
            /// <returns>The en of the animation for <see cref="SlideAnimation.AnimationPropertyPath"/></returns>
            protected override double GetEnd(double range)
            {
                return 0.0;
            }
        }

        /// <summary>
        /// The top-down animation direction.
        /// </summary>
        private class TopDownSlideDirection : SlideAnimation
        {
            /// <summary>
            /// Gets the dimension we're sliding in (use height)
            /// </summary>
            protected override DependencyProperty DimensionProperty
            {
                get
                {
                    return FrameworkElement.ActualHeightProperty;
                }
            }

            /// <summary>
            /// Gets the animation property path.
            /// </summary>
            protected override string AnimationPropertyPath
            {
                get
                {
                    return "(UIElement.RenderTransform).(TranslateTransform.Y)";
                }
            }

            /// <summary>
            /// Gets the starting value to the animation.
            /// </summary>
            /// <param name="range">The range to consider valid for animations on this element.</param>
            /// <returns>The start of the animation for <see cref="SlideAnimation.AnimationPropertyPath"/></returns>
            protected override double GetStart(double range)
            {
                // Starts one full height above (negative Y), so the element enters moving
                // downwards.
                return -range;
            }

            /// <summary>
            /// Gets the final value for the animation.
            /// </summary>
            /// <param name="range">The range to consider valid for animations on this element.</param>
            /// <returns>The en of the animation for <see cref="SlideAnimation.AnimationPropertyPath"/></returns>
            protected override double GetEnd(double range)
            {
                return 0.0;
            }
        }
    }
}

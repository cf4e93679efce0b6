// Stand-in for the phone toolkit's transitions that the program compiles under its own namespace: each one fades the element in or out.
namespace Drive.Controls.Toolkit
{
    using System;
    using System.Windows;
    using System.Windows.Media.Animation;

    /// <summary>
    /// A transition played by a storyboard.
    /// </summary>
    internal class Transition : ITransition
    {
        private readonly Storyboard storyboard;

        public Transition(Storyboard storyboard)
        {
            this.storyboard = storyboard;
        }

        public event EventHandler Completed
        {
            add { storyboard.Completed += value; }
            remove { storyboard.Completed -= value; }
        }

        public void Stop() { storyboard.Stop(); }
        public ClockState GetCurrentState() { return storyboard.GetCurrentState(); }
        public TimeSpan GetCurrentTime() { return storyboard.GetCurrentTime(); }
        public void Pause() { storyboard.Pause(); }
        public void Resume() { storyboard.Resume(); }
        public void Seek(TimeSpan offset) { storyboard.Seek(offset); }
        public void SeekAlignedToLastTick(TimeSpan offset) { storyboard.Seek(offset); }
        public void SkipToFill() { storyboard.SkipToFill(); }
        public void Begin() { storyboard.Begin(); }
    }

    /// <summary>
    /// The transitions of the toolkit: the modes ending in "In" fade the element in, the others fade it out.
    /// </summary>
    internal static class Transitions
    {
        private static readonly Duration FadeDuration = new Duration(TimeSpan.FromMilliseconds(250));

        public static ITransition Slide(UIElement element, SlideTransitionMode mode)
        {
            return Fade(element, mode.ToString().EndsWith("In"));
        }

        public static ITransition Swivel(UIElement element, SwivelTransitionMode mode)
        {
            return Fade(element, mode.ToString().EndsWith("In"));
        }

        public static ITransition Turnstile(UIElement element, TurnstileTransitionMode mode)
        {
            return Fade(element, mode.ToString().EndsWith("In"));
        }

        private static ITransition Fade(UIElement element, bool fadeIn)
        {
            var animation = new DoubleAnimation { From = fadeIn ? 0 : 1, To = fadeIn ? 1 : 0, Duration = FadeDuration };
            Storyboard.SetTarget(animation, element);
            Storyboard.SetTargetProperty(animation, new PropertyPath(UIElement.OpacityProperty));
            var storyboard = new Storyboard();
            storyboard.Children.Add(animation);
            return new Transition(storyboard);
        }
    }

    /// <summary>
    /// Turns the target element in or out.
    /// </summary>
    public class SwivelTransition : TransitionElement
    {
        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register("Mode", typeof(SwivelTransitionMode), typeof(SwivelTransition), null);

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

    /// <summary>
    /// Turns the target element like a turnstile.
    /// </summary>
    public class TurnstileTransition : TransitionElement
    {
        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register("Mode", typeof(TurnstileTransitionMode), typeof(TurnstileTransition), null);

        public TurnstileTransitionMode Mode
        {
            get { return (TurnstileTransitionMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        public override ITransition GetTransition(UIElement element)
        {
            return Transitions.Turnstile(element, Mode);
        }
    }
}

// Stand-in for the phone platform: System.Windows.Media.Animation (storyboards reach their end values, easing functions).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Threading;

namespace System.Windows.Media.Animation
{
    public enum ClockState { Active, Filling, Stopped }
    public enum FillBehavior { HoldEnd, Stop }
    public enum EasingMode { EaseOut, EaseIn, EaseInOut }

    public struct RepeatBehavior
    {
        public RepeatBehavior(double count) { Count = count; HasCount = true; }
        public double Count { get; }
        public bool HasCount { get; }
        public static RepeatBehavior Forever => new RepeatBehavior();
    }

    public struct KeyTime
    {
        public TimeSpan TimeSpan { get; private set; }
        public static KeyTime FromTimeSpan(TimeSpan timeSpan) => new KeyTime { TimeSpan = timeSpan };
        public static implicit operator KeyTime(TimeSpan timeSpan) => FromTimeSpan(timeSpan);
    }

    public abstract class Timeline : DependencyObject
    {
        public static readonly DependencyProperty TargetNameProperty = DependencyProperty.RegisterAttached("TargetName", typeof(string), typeof(Storyboard), null);
        public static readonly DependencyProperty TargetPropertyProperty = DependencyProperty.RegisterAttached("TargetProperty", typeof(PropertyPath), typeof(Storyboard), null);

        public TimeSpan? BeginTime { get; set; } = TimeSpan.Zero;
        public Duration Duration { get; set; } = Duration.Automatic;
        public bool AutoReverse { get; set; }
        public RepeatBehavior RepeatBehavior { get; set; } = new RepeatBehavior(1);
        public FillBehavior FillBehavior { get; set; }
        public event EventHandler Completed;

        /// <summary>The element whose names TargetName refers to (set by the XAML loader).</summary>
        internal FrameworkElement NameScopeElement;
        internal DependencyObject Target;

        internal void RaiseCompleted() => Completed?.Invoke(this, EventArgs.Empty);

        /// <summary>Time until this timeline ends (one pass, without repeats).</summary>
        internal virtual TimeSpan Length => (BeginTime ?? TimeSpan.Zero) + (Duration.HasTimeSpan ? Duration.TimeSpan : NaturalLength) ;
        internal virtual TimeSpan NaturalLength => TimeSpan.Zero;
        /// <summary>Sets the animated property to where the animation ends.</summary>
        internal virtual void ApplyEnd(FrameworkElement scope) { }
        internal virtual void Restore() { }
    }

    [ContentProperty("Children")]
    public sealed class Storyboard : Timeline
    {
        ClockState state = ClockState.Stopped;
        DispatcherTimer timer;
        FrameworkElement scope;

        public TimelineCollection Children { get; } = new TimelineCollection();

        public static void SetTarget(Timeline timeline, DependencyObject target) => timeline.Target = target;
        public static void SetTargetName(Timeline element, string name) => element.SetValue(TargetNameProperty, name);
        public static string GetTargetName(Timeline element) => (string)element.GetValue(TargetNameProperty);
        public static void SetTargetProperty(Timeline element, PropertyPath path) => element.SetValue(TargetPropertyProperty, path);
        public static PropertyPath GetTargetProperty(Timeline element) => (PropertyPath)element.GetValue(TargetPropertyProperty);

        internal override TimeSpan NaturalLength => Children.Count == 0 ? TimeSpan.Zero : Children.Max(c => c.Length);

        /// <summary>Runs the storyboard: after its length the animated properties hold their end values and Completed is raised.</summary>
        public void Begin() => BeginIn(NameScopeElement);

        internal void BeginIn(FrameworkElement nameScope)
        {
            Stop(false);
            scope = nameScope ?? NameScopeElement;
            state = ClockState.Active;
            var length = Length;
            bool forever = !RepeatBehavior.HasCount || Children.Any(c => !c.RepeatBehavior.HasCount);
            if (length <= TimeSpan.Zero) Finish(forever);
            else
            {
                timer = new DispatcherTimer { Interval = length };
                timer.Tick += (s, e) => { timer.Stop(); timer = null; Finish(forever); };
                timer.Start();
            }
        }

        void Finish(bool forever)
        {
            PassTarget();
            foreach (var c in Children) c.ApplyEnd(c.NameScopeElement ?? scope);
            if (forever) return;
            state = FillBehavior == FillBehavior.HoldEnd ? ClockState.Filling : ClockState.Stopped;
            var d = Deployment.Current.Dispatcher;
            d.BeginInvoke(() => { RaiseCompleted(); foreach (var c in Children) c.RaiseCompleted(); });
        }

        internal override void ApplyEnd(FrameworkElement s) { PassTarget(); foreach (var c in Children) c.ApplyEnd(c.NameScopeElement ?? s); }

        /// <summary>Children without a target of their own animate the storyboard's target.</summary>
        void PassTarget()
        {
            string name = GetTargetName(this);
            foreach (var c in Children)
            {
                if (c.Target == null && GetTargetName(c) == null) { if (Target != null) c.Target = Target; else if (name != null) SetTargetName(c, name); }
                if (GetTargetProperty(c) == null && GetTargetProperty(this) != null) SetTargetProperty(c, GetTargetProperty(this));
            }
        }
        internal override void Restore() { foreach (var c in Children) c.Restore(); }

        public void Stop() => Stop(true);
        void Stop(bool restore)
        {
            timer?.Stop(); timer = null;
            if (restore && state != ClockState.Stopped) Restore();
            state = ClockState.Stopped;
        }
        public void Pause() => timer?.Stop();
        public void Resume() => timer?.Start();
        public void Seek(TimeSpan offset) { }
        public void SkipToFill()
        {
            if (state != ClockState.Active) return;
            timer?.Stop(); timer = null;
            Finish(false);
        }
        public ClockState GetCurrentState() => state;
        public TimeSpan GetCurrentTime() => TimeSpan.Zero;
    }

    public sealed class TimelineCollection : Collection<Timeline> { }

    /// <summary>An animation of one property: finds its target and sets the end value; Stop puts the old value back.</summary>
    public abstract class PropertyAnimation : Timeline
    {
        DependencyObject animated;
        DependencyProperty animatedProperty;
        object before;
        bool applied;

        internal override TimeSpan Length
        {
            get
            {
                var one = (Duration.HasTimeSpan ? Duration.TimeSpan : NaturalLength);
                if (AutoReverse) one += one;
                if (RepeatBehavior.HasCount) one = TimeSpan.FromTicks((long)(one.Ticks * Math.Max(1, RepeatBehavior.Count)));
                return (BeginTime ?? TimeSpan.Zero) + one;
            }
        }
        internal override TimeSpan NaturalLength => TimeSpan.FromSeconds(1);

        internal abstract object EndValue(object current);

        internal override void ApplyEnd(FrameworkElement scope)
        {
            if (!Resolve(scope)) return;
            object current = animated.GetValue(animatedProperty);
            if (!applied) { before = current; applied = true; }
            animated.SetValueCore(animatedProperty, AutoReverse ? (FromValue ?? before) : EndValue(current));
        }

        internal virtual object FromValue => null;

        internal override void Restore()
        {
            if (applied && animated != null) animated.SetValueCore(animatedProperty, before);
            applied = false;
        }

        bool Resolve(FrameworkElement scope)
        {
            var target = Target;
            string name = Storyboard.GetTargetName(this);
            if (target == null && name != null) target = scope?.FindName(name) as DependencyObject;
            if (target == null) target = scope;
            var path = Storyboard.GetTargetProperty(this);
            if (target == null || path == null) return false;
            if (path.Property != null) { animated = target; animatedProperty = path.Property; return true; }
            // "(UIElement.RenderTransform).(CompositeTransform.TranslateX)" or "Opacity"
            var steps = Split(path.Path);
            object obj = target;
            for (int i = 0; i < steps.Count; i++)
            {
                if (!(obj is DependencyObject d)) return false;
                var dp = Xaml.XamlLoader.FindProperty(d.GetType(), steps[i]);
                if (dp == null) return false;
                if (i == steps.Count - 1) { animated = d; animatedProperty = dp; return true; }
                obj = d.GetValue(dp);
                if (obj is Media.TransformGroup g && i + 1 < steps.Count && steps[i + 1].StartsWith("Children[")) { obj = g.Children[int.Parse(steps[++i].Substring(9).TrimEnd(']'))]; }
            }
            return false;
        }

        static List<string> Split(string path)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i <= path.Length; i++)
            {
                if (i == path.Length || (path[i] == '.' && depth == 0))
                {
                    string p = path.Substring(start, i - start).Trim();
                    if (p.Length > 0) parts.Add(p.Trim('(', ')'));
                    start = i + 1;
                }
                else if (path[i] == '(') depth++;
                else if (path[i] == ')') depth--;
            }
            return parts;
        }
    }

    public sealed class DoubleAnimation : PropertyAnimation
    {
        public double? From { get; set; }
        public double? To { get; set; }
        public double? By { get; set; }
        public IEasingFunction EasingFunction { get; set; }
        internal override object FromValue => From;
        internal override object EndValue(object current) => To ?? (From ?? (double)current) + (By ?? 0);
    }

    public sealed class ColorAnimation : PropertyAnimation
    {
        public Color? From { get; set; }
        public Color? To { get; set; }
        public IEasingFunction EasingFunction { get; set; }
        internal override object FromValue => From;
        internal override object EndValue(object current) => To ?? From ?? current;
    }

    public sealed class PointAnimation : PropertyAnimation
    {
        public Point? From { get; set; }
        public Point? To { get; set; }
        public IEasingFunction EasingFunction { get; set; }
        internal override object FromValue => From;
        internal override object EndValue(object current) => To ?? From ?? current;
    }

    public abstract class KeyFrameAnimation<TFrame> : PropertyAnimation where TFrame : KeyFrame
    {
        internal readonly List<TFrame> Frames = new List<TFrame>();
        internal override TimeSpan NaturalLength => Frames.Count == 0 ? TimeSpan.Zero : Frames.Max(f => f.KeyTime.TimeSpan);
        internal override object EndValue(object current) => Frames.Count == 0 ? current : Frames.OrderBy(f => f.KeyTime.TimeSpan).Last().ValueObject;
    }

    public abstract class KeyFrame : DependencyObject
    {
        public KeyTime KeyTime { get; set; }
        internal abstract object ValueObject { get; }
    }

    public class ObjectKeyFrame : KeyFrame
    {
        public object Value { get; set; }
        internal override object ValueObject => Value;
    }
    public sealed class DiscreteObjectKeyFrame : ObjectKeyFrame { }

    public class DoubleKeyFrame : KeyFrame
    {
        public double Value { get; set; }
        internal override object ValueObject => Value;
    }
    public sealed class DiscreteDoubleKeyFrame : DoubleKeyFrame { }
    public sealed class LinearDoubleKeyFrame : DoubleKeyFrame { }
    public sealed class EasingDoubleKeyFrame : DoubleKeyFrame { public IEasingFunction EasingFunction { get; set; } }
    public sealed class SplineDoubleKeyFrame : DoubleKeyFrame { }

    public sealed class ObjectKeyFrameCollection : Collection<ObjectKeyFrame>
    {
        readonly List<ObjectKeyFrame> frames;
        internal ObjectKeyFrameCollection(List<ObjectKeyFrame> frames) { this.frames = frames; }
        protected override void InsertItem(int index, ObjectKeyFrame item) { base.InsertItem(index, item); frames.Insert(index, item); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); frames.RemoveAt(index); }
        protected override void ClearItems() { base.ClearItems(); frames.Clear(); }
    }

    public sealed class DoubleKeyFrameCollection : Collection<DoubleKeyFrame>
    {
        readonly List<DoubleKeyFrame> frames;
        internal DoubleKeyFrameCollection(List<DoubleKeyFrame> frames) { this.frames = frames; }
        protected override void InsertItem(int index, DoubleKeyFrame item) { base.InsertItem(index, item); frames.Insert(index, item); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); frames.RemoveAt(index); }
        protected override void ClearItems() { base.ClearItems(); frames.Clear(); }
    }

    [ContentProperty("KeyFrames")]
    public sealed class ObjectAnimationUsingKeyFrames : KeyFrameAnimation<ObjectKeyFrame>
    {
        public ObjectAnimationUsingKeyFrames() { KeyFrames = new ObjectKeyFrameCollection(Frames); }
        public ObjectKeyFrameCollection KeyFrames { get; }
    }

    [ContentProperty("KeyFrames")]
    public sealed class DoubleAnimationUsingKeyFrames : KeyFrameAnimation<DoubleKeyFrame>
    {
        public DoubleAnimationUsingKeyFrames() { KeyFrames = new DoubleKeyFrameCollection(Frames); }
        public DoubleKeyFrameCollection KeyFrames { get; }
    }

    public interface IEasingFunction { double Ease(double normalizedTime); }

    /// <summary>Maps animation progress (0..1) through its curve in the chosen mode.</summary>
    public abstract class EasingFunctionBase : DependencyObject, IEasingFunction
    {
        public EasingMode EasingMode { get; set; } = EasingMode.EaseOut;
        public double Ease(double t)
        {
            switch (EasingMode)
            {
                case EasingMode.EaseIn: return EaseInCore(t);
                case EasingMode.EaseOut: return 1 - EaseInCore(1 - t);
                default: return t < 0.5 ? EaseInCore(t * 2) / 2 : 1 - EaseInCore((1 - t) * 2) / 2;
            }
        }
        protected abstract double EaseInCore(double normalizedTime);
    }

    public sealed class PowerEase : EasingFunctionBase { public double Power { get; set; } = 2; protected override double EaseInCore(double t) => Math.Pow(t, Math.Max(0, Power)); }
    public sealed class QuadraticEase : EasingFunctionBase { protected override double EaseInCore(double t) => t * t; }
    public sealed class CubicEase : EasingFunctionBase { protected override double EaseInCore(double t) => t * t * t; }
    public sealed class QuarticEase : EasingFunctionBase { protected override double EaseInCore(double t) => t * t * t * t; }
    public sealed class QuinticEase : EasingFunctionBase { protected override double EaseInCore(double t) => t * t * t * t * t; }
    public sealed class SineEase : EasingFunctionBase { protected override double EaseInCore(double t) => 1 - Math.Sin(Math.PI / 2 * (1 - t)); }
    public sealed class CircleEase : EasingFunctionBase { protected override double EaseInCore(double t) => 1 - Math.Sqrt(1 - t * t); }
    public sealed class ExponentialEase : EasingFunctionBase
    {
        public double Exponent { get; set; } = 2;
        protected override double EaseInCore(double t) => Exponent == 0 ? t : (Math.Exp(Exponent * t) - 1) / (Math.Exp(Exponent) - 1);
    }
    public sealed class BackEase : EasingFunctionBase
    {
        public double Amplitude { get; set; } = 1;
        protected override double EaseInCore(double t) => t * t * t - t * Amplitude * Math.Sin(Math.PI * t);
    }
    public sealed class ElasticEase : EasingFunctionBase
    {
        public int Oscillations { get; set; } = 3;
        public double Springiness { get; set; } = 3;
        protected override double EaseInCore(double t)
        {
            double e = Springiness == 0 ? t : (Math.Exp(Springiness * t) - 1) / (Math.Exp(Springiness) - 1);
            return e * Math.Sin((2 * Math.PI * Oscillations + Math.PI / 2) * t);
        }
    }
    public sealed class BounceEase : EasingFunctionBase
    {
        public int Bounces { get; set; } = 3;
        public double Bounciness { get; set; } = 2;
        /// <summary>Bounces whose height shrinks by Bounciness each time, ending at 1.</summary>
        protected override double EaseInCore(double t)
            => Math.Pow(t, Math.Max(1, Bounciness)) * Math.Abs(Math.Sin((Math.Max(0, Bounces) + 0.5) * Math.PI * t));
    }
}

// Stand-in for the phone platform: System.Windows.UIElement and FrameworkElement (element tree, names, events, bindings).
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows
{
    public abstract class UIElement : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), null);
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));
        public static readonly DependencyProperty IsHitTestVisibleProperty = DependencyProperty.Register("IsHitTestVisible", typeof(bool), typeof(UIElement), new PropertyMetadata(true));
        public static readonly DependencyProperty RenderTransformProperty = DependencyProperty.Register("RenderTransform", typeof(Transform), typeof(UIElement), null);
        public static readonly DependencyProperty RenderTransformOriginProperty = DependencyProperty.Register("RenderTransformOrigin", typeof(Point), typeof(UIElement), null);
        public static readonly DependencyProperty ProjectionProperty = DependencyProperty.Register("Projection", typeof(Projection), typeof(UIElement), null);
        public static readonly DependencyProperty ClipProperty = DependencyProperty.Register("Clip", typeof(Geometry), typeof(UIElement), null);
        public static readonly DependencyProperty CacheModeProperty = DependencyProperty.Register("CacheMode", typeof(CacheMode), typeof(UIElement), null);

        public Visibility Visibility { get => (Visibility)GetValue(VisibilityProperty); set => SetValue(VisibilityProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public bool IsHitTestVisible { get => (bool)GetValue(IsHitTestVisibleProperty); set => SetValue(IsHitTestVisibleProperty, value); }
        public Transform RenderTransform { get => (Transform)GetValue(RenderTransformProperty); set => SetValue(RenderTransformProperty, value); }
        public Point RenderTransformOrigin { get => (Point)GetValue(RenderTransformOriginProperty); set => SetValue(RenderTransformOriginProperty, value); }
        public Projection Projection { get => (Projection)GetValue(ProjectionProperty); set => SetValue(ProjectionProperty, value); }
        public Geometry Clip { get => (Geometry)GetValue(ClipProperty); set => SetValue(ClipProperty, value); }
        public CacheMode CacheMode { get => (CacheMode)GetValue(CacheModeProperty); set => SetValue(CacheModeProperty, value); }
        public static readonly RoutedEvent KeyUpEvent = new RoutedEvent("KeyUp");
        readonly List<(RoutedEvent routedEvent, Delegate handler, bool handledEventsToo)> added = new List<(RoutedEvent, Delegate, bool)>();

        /// <summary>Adds a handler of a routed event; with handledEventsToo it also hears the event once handled.</summary>
        public void AddHandler(RoutedEvent routedEvent, Delegate handler, bool handledEventsToo) => added.Add((routedEvent, handler, handledEventsToo));
        void RaiseAdded(RoutedEvent routedEvent, RoutedEventArgs e)
        {
            foreach (var a in added.ToList())
                if (a.routedEvent == routedEvent && (a.handledEventsToo || !(e is IHandled h && h.Handled))) a.handler.DynamicInvoke(this, e);
        }

        public event EventHandler<GestureEventArgs> Tap;
        public event EventHandler<GestureEventArgs> DoubleTap;
        public event EventHandler<GestureEventArgs> Hold;
        public event EventHandler<ManipulationStartedEventArgs> ManipulationStarted;
        public event EventHandler<ManipulationDeltaEventArgs> ManipulationDelta;
        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;
        public event RoutedEventHandler GotFocus;
        public event RoutedEventHandler LostFocus;
        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event MouseEventHandler MouseMove;
        public event MouseEventHandler MouseEnter;
        public event MouseEventHandler MouseLeave;

        // ---- element tree ----
        internal DependencyObject ParentObject;
        internal override DependencyObject InheritanceParent => ParentObject;
        /// <summary>Root of a XAML file or template: names below it are looked up here.</summary>
        internal Dictionary<string, object> NameScope;
        /// <summary>Children in the tree (content, panel children, template root).</summary>
        internal virtual IEnumerable<UIElement> VisualChildren => Enumerable.Empty<UIElement>();

        internal IEnumerable<UIElement> Descendants()
        {
            foreach (var c in VisualChildren)
            {
                yield return c;
                foreach (var d in c.Descendants()) yield return d;
            }
        }

        internal IEnumerable<UIElement> AncestorsAndSelf()
        {
            for (DependencyObject e = this; e is UIElement u; e = u.ParentObject) yield return u;
        }

        internal void AddChild(UIElement child)
        {
            if (child == null) return;
            child.ParentObject = this;
            child.InheritedContextChanged();
            if (IsLive) child.SetLive(true);
        }

        internal void RemoveChild(UIElement child)
        {
            if (child == null || child.ParentObject != this) return;
            child.ParentObject = null;
            child.SetLive(false);
            child.InheritedContextChanged();
        }

        /// <summary>The inherited DataContext may have changed, or the element joined the tree: tell this element and those below it (their bindings by ElementName now find their element).</summary>
        internal void InheritedContextChanged()
        {
            RaiseInheritedChanged(FrameworkElement.DataContextProperty, null, GetValue(FrameworkElement.DataContextProperty));
            RefreshBindings();
            foreach (var c in VisualChildren.ToList()) c.InheritedContextChanged();
        }

        // ---- loaded state ----
        internal bool IsLive, IsLoadedRaised;
        internal void SetLive(bool live)
        {
            if (IsLive == live) return;
            IsLive = live;
            foreach (var c in VisualChildren.ToList()) c.SetLive(live);
            if (live) Dispatcher.BeginInvoke(() => { if (IsLive && !IsLoadedRaised) { IsLoadedRaised = true; OnLoadedCore(); } });
            else if (IsLoadedRaised) { IsLoadedRaised = false; OnUnloadedCore(); }
        }
        internal virtual void OnLoadedCore() { }
        internal virtual void OnUnloadedCore() { }

        // ---- layout (no layout engine: sizes are what was set) ----
        public Size DesiredSize { get; private set; }
        public Size RenderSize => new Size(Math.Max(0, (this as FrameworkElement)?.ActualWidth ?? 0), Math.Max(0, (this as FrameworkElement)?.ActualHeight ?? 0));
        public void Measure(Size availableSize) => DesiredSize = RenderSize;
        public void Arrange(Rect finalRect) { }
        public void UpdateLayout() { }
        public GeneralTransform TransformToVisual(UIElement visual) => new TranslateTransform();

        // ---- routed events: raised from this element up through its parents until handled ----
        internal void RaiseTap(GestureEventArgs e) => Route(e, u => { (u as Control)?.OnTap(e); u.Tap?.Invoke(u, e); });
        internal void RaiseDoubleTap(GestureEventArgs e) => Route(e, u => { (u as Control)?.OnDoubleTap(e); u.DoubleTap?.Invoke(u, e); });
        internal void RaiseHold(GestureEventArgs e) => Route(e, u => { (u as Control)?.OnHold(e); u.Hold?.Invoke(u, e); });
        internal void RaiseManipulationStarted(ManipulationStartedEventArgs e) => Route(e, u => { (u as Control)?.OnManipulationStarted(e); u.ManipulationStarted?.Invoke(u, e); });
        internal void RaiseManipulationDelta(ManipulationDeltaEventArgs e) => Route(e, u => { (u as Control)?.OnManipulationDelta(e); u.ManipulationDelta?.Invoke(u, e); });
        internal void RaiseManipulationCompleted(ManipulationCompletedEventArgs e) => Route(e, u => { (u as Control)?.OnManipulationCompleted(e); u.ManipulationCompleted?.Invoke(u, e); });
        internal void RaiseKeyDown(KeyEventArgs e) => Route(e, u => { (u as Control)?.OnKeyDown(e); u.KeyDown?.Invoke(u, e); });
        internal void RaiseKeyUp(KeyEventArgs e) => Route(e, u => { (u as Control)?.OnKeyUp(e); u.KeyUp?.Invoke(u, e); u.RaiseAdded(KeyUpEvent, e); });
        internal void RaiseMouseLeftButtonDown(MouseButtonEventArgs e) => Route(e, u => { (u as Control)?.OnMouseLeftButtonDown(e); u.MouseLeftButtonDown?.Invoke(u, e); });
        internal void RaiseMouseLeftButtonUp(MouseButtonEventArgs e) => Route(e, u => { (u as Control)?.OnMouseLeftButtonUp(e); u.MouseLeftButtonUp?.Invoke(u, e); });
        internal void RaiseGotFocus(RoutedEventArgs e) => Route(e, u => { (u as Control)?.OnGotFocus(e); u.GotFocus?.Invoke(u, e); });
        internal void RaiseLostFocus(RoutedEventArgs e) => Route(e, u => { (u as Control)?.OnLostFocus(e); u.LostFocus?.Invoke(u, e); });
        internal void RaiseMouseMove(MouseEventArgs e) => Route(e, u => { (u as Control)?.OnMouseMove(e); u.MouseMove?.Invoke(u, e); });
        internal void RaiseMouseEnter(MouseEventArgs e) { (this as Control)?.OnMouseEnter(e); MouseEnter?.Invoke(this, e); }
        internal void RaiseMouseLeave(MouseEventArgs e) { (this as Control)?.OnMouseLeave(e); MouseLeave?.Invoke(this, e); }

        void Route(RoutedEventArgs e, Action<UIElement> raise)
        {
            e.OriginalSource = e.OriginalSource ?? this;
            foreach (var u in AncestorsAndSelf().ToList())
            {
                raise(u);
                if (e is IHandled h && h.Handled) break;
            }
        }
    }

    /// <summary>Routed event arguments that stop their route once handled.</summary>
    internal interface IHandled { bool Handled { get; } }

    public class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty DataContextProperty = DependencyProperty.Register("DataContext", typeof(object), typeof(FrameworkElement), new PropertyMetadata(null) { Inherits = true });
        public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(FrameworkElement), new PropertyMetadata(""));
        public static readonly DependencyProperty TagProperty = DependencyProperty.Register("Tag", typeof(object), typeof(FrameworkElement), null);
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty MinWidthProperty = DependencyProperty.Register("MinWidth", typeof(double), typeof(FrameworkElement), null);
        public static readonly DependencyProperty MinHeightProperty = DependencyProperty.Register("MinHeight", typeof(double), typeof(FrameworkElement), null);
        public static readonly DependencyProperty MaxWidthProperty = DependencyProperty.Register("MaxWidth", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.PositiveInfinity));
        public static readonly DependencyProperty MaxHeightProperty = DependencyProperty.Register("MaxHeight", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.PositiveInfinity));
        public static readonly DependencyProperty ActualWidthProperty = DependencyProperty.Register("ActualWidth", typeof(double), typeof(FrameworkElement), null);
        public static readonly DependencyProperty ActualHeightProperty = DependencyProperty.Register("ActualHeight", typeof(double), typeof(FrameworkElement), null);
        public static readonly DependencyProperty MarginProperty = DependencyProperty.Register("Margin", typeof(Thickness), typeof(FrameworkElement), null);
        public static readonly DependencyProperty HorizontalAlignmentProperty = DependencyProperty.Register("HorizontalAlignment", typeof(HorizontalAlignment), typeof(FrameworkElement), new PropertyMetadata(HorizontalAlignment.Stretch));
        public static readonly DependencyProperty VerticalAlignmentProperty = DependencyProperty.Register("VerticalAlignment", typeof(VerticalAlignment), typeof(FrameworkElement), new PropertyMetadata(VerticalAlignment.Stretch));
        public static readonly DependencyProperty StyleProperty = DependencyProperty.Register("Style", typeof(Style), typeof(FrameworkElement), new PropertyMetadata((d, e) => ((Style)e.NewValue)?.ApplyTo(d)));
        public static readonly DependencyProperty FlowDirectionProperty = DependencyProperty.Register("FlowDirection", typeof(FlowDirection), typeof(FrameworkElement), null);
        public static readonly DependencyProperty LanguageProperty = DependencyProperty.Register("Language", typeof(Markup.XmlLanguage), typeof(FrameworkElement), null);

        /// <summary>Whether manipulations go to this element alone (a routing hint; every element is reached here).</summary>
        public bool UseOptimizedManipulationRouting { get; set; } = true;
        public string Name { get => (string)GetValue(NameProperty); set => SetValue(NameProperty, value); }
        public object DataContext { get => GetValue(DataContextProperty); set => SetValue(DataContextProperty, value); }
        public object Tag { get => GetValue(TagProperty); set => SetValue(TagProperty, value); }
        public double Width { get => (double)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
        public double Height { get => (double)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
        public double MinWidth { get => (double)GetValue(MinWidthProperty); set => SetValue(MinWidthProperty, value); }
        public double MinHeight { get => (double)GetValue(MinHeightProperty); set => SetValue(MinHeightProperty, value); }
        public double MaxWidth { get => (double)GetValue(MaxWidthProperty); set => SetValue(MaxWidthProperty, value); }
        public double MaxHeight { get => (double)GetValue(MaxHeightProperty); set => SetValue(MaxHeightProperty, value); }
        /// <summary>No layout engine: the set width; else, when stretched, the parent's less the margins (the screen's for the root); else 0.</summary>
        public double ActualWidth => Actual(Width, HorizontalAlignment == HorizontalAlignment.Stretch && !(ParentObject is Controls.StackPanel sp && sp.Orientation == Controls.Orientation.Horizontal),
            p => p.ActualWidth, Margin.Left + Margin.Right, MinWidth, MaxWidth, true);
        public double ActualHeight => Actual(Height, VerticalAlignment == VerticalAlignment.Stretch && !(ParentObject is Controls.StackPanel sp && sp.Orientation == Controls.Orientation.Vertical),
            p => p.ActualHeight, Margin.Top + Margin.Bottom, MinHeight, MaxHeight, false);

        double Actual(double set, bool stretched, Func<FrameworkElement, double> parentSize, double margins, double min, double max, bool horizontal)
        {
            double v = 0;
            if (!double.IsNaN(set)) v = set;
            else if (stretched)
            {
                if (ParentObject is FrameworkElement p) v = parentSize(p) - margins;
                else if (ParentObject == null && IsLive && Application.Current != null)
                    v = (horizontal ? Application.Current.Host.Content.ActualWidth : Application.Current.Host.Content.ActualHeight) - margins;
            }
            return Math.Max(0, Math.Min(max, Math.Max(min, v)));
        }
        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public HorizontalAlignment HorizontalAlignment { get => (HorizontalAlignment)GetValue(HorizontalAlignmentProperty); set => SetValue(HorizontalAlignmentProperty, value); }
        public VerticalAlignment VerticalAlignment { get => (VerticalAlignment)GetValue(VerticalAlignmentProperty); set => SetValue(VerticalAlignmentProperty, value); }
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
        public FlowDirection FlowDirection { get => (FlowDirection)GetValue(FlowDirectionProperty); set => SetValue(FlowDirectionProperty, value); }
        public Markup.XmlLanguage Language { get => (Markup.XmlLanguage)GetValue(LanguageProperty); set => SetValue(LanguageProperty, value); }
        public DependencyObject Parent => ParentObject;

        ResourceDictionary resources;
        public ResourceDictionary Resources
        {
            get => resources ?? (resources = new ResourceDictionary { Owner = this });
            set { resources = value; if (value != null) value.Owner = this; }
        }
        public TriggerCollection Triggers { get; } = new TriggerCollection();

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;
        public event SizeChangedEventHandler SizeChanged;
        public event EventHandler LayoutUpdated;
        public event EventHandler<ValidationErrorEventArgs> BindingValidationError;

        internal override void OnLoadedCore()
        {
            if (Style == null && FindImplicitStyle() is Style implicitStyle) Style = implicitStyle;
            (this as Control)?.ApplyTemplate();
            Loaded?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            LayoutUpdated?.Invoke(this, EventArgs.Empty);
        }
        internal override void OnUnloadedCore() => Unloaded?.Invoke(this, new RoutedEventArgs { OriginalSource = this });

        internal override void OnPropertyChangedCore(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == DataContextProperty)
            {
                RefreshBindings();
                foreach (var c in VisualChildren.ToList()) c.InheritedContextChanged();
            }
            else if (e.Property == WidthProperty || e.Property == HeightProperty)
            {
                var old = e.Property == WidthProperty ? new Size(Math.Max(0, ZeroIfNaN((double)e.OldValue)), ActualHeight) : new Size(ActualWidth, Math.Max(0, ZeroIfNaN((double)e.OldValue)));
                SizeChanged?.Invoke(this, new SizeChangedEventArgs(old, RenderSize) { OriginalSource = this });
            }
        }
        static double ZeroIfNaN(double d) => double.IsNaN(d) ? 0 : d;

        /// <summary>A style keyed by this element's type, in the resources above it or the application's.</summary>
        Style FindImplicitStyle()
        {
            foreach (var u in AncestorsAndSelf())
                if (u is FrameworkElement fe && fe.resources != null && fe.resources.TryFind(GetType(), out var s)) return s as Style;
            return Application.Current != null && Application.Current.Resources.TryFind(GetType(), out var a) ? a as Style : null;
        }

        /// <summary>Finds a named element (or named resource) in this element's name scope.</summary>
        public object FindName(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            UIElement scope = this;
            foreach (var u in AncestorsAndSelf()) { scope = u; if (u.NameScope != null) break; }
            if (scope.NameScope != null && scope.NameScope.TryGetValue(name, out var found)) return found;
            return FindInScope(scope, name);
        }

        static object FindInScope(UIElement scope, string name)
        {
            if (scope is FrameworkElement fe && fe.Name == name) return fe;
            foreach (var c in scope.VisualChildren)
            {
                if (c.NameScope != null) { if (c is FrameworkElement f && f.Name == name) return f; continue; }
                var r = FindInScope(c, name);
                if (r != null) return r;
            }
            return null;
        }

        public BindingExpression SetBinding(DependencyProperty dp, Binding binding) => SetBindingExpression(dp, new BindingExpression(binding));
        public BindingExpression GetBindingExpression(DependencyProperty dp) => Bindings.TryGetValue(dp, out var b) ? b : null;

        public virtual void OnApplyTemplate() { }
        protected virtual Size MeasureOverride(Size availableSize) => availableSize;
        protected virtual Size ArrangeOverride(Size finalSize) => finalSize;

        internal void RaiseBindingValidationError(ValidationErrorEventArgs e) => BindingValidationError?.Invoke(this, e);
    }

    public sealed class TriggerCollection : List<object> { }

    public class ValidationErrorEventArgs : RoutedEventArgs
    {
        public Exception Exception { get; set; }
        public bool Handled { get; set; }
    }
}

namespace System.Windows.Input
{
    public enum Key
    {
        None = 0, Back = 1, Tab = 2, Enter = 3, Shift = 4, Ctrl = 5, Alt = 6, CapsLock = 7, Escape = 8, Space = 9,
        PageUp = 10, PageDown = 11, End = 12, Home = 13, Left = 14, Up = 15, Right = 16, Down = 17, Insert = 18, Delete = 19,
        D0 = 20, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A = 30, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Unknown = 255
    }

    public enum TouchAction { Down = 1, Move = 2, Up = 3 }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);
    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class GestureEventArgs : RoutedEventArgs, IHandled
    {
        internal Point Position;
        public bool Handled { get; set; }
        public Point GetPosition(UIElement relativeTo) => Position;
    }

    public class KeyEventArgs : RoutedEventArgs, IHandled
    {
        public KeyEventArgs(Key key = Key.None) { Key = key; }
        public Key Key { get; }
        public int PlatformKeyCode { get; set; }
        public bool Handled { get; set; }
    }

    public class MouseEventArgs : RoutedEventArgs
    {
        internal Point Position;
        public Point GetPosition(UIElement relativeTo) => Position;
    }

    public class MouseButtonEventArgs : MouseEventArgs, IHandled
    {
        public bool Handled { get; set; }
    }

    public sealed class ManipulationDelta
    {
        public Point Translation { get; set; }
        public Point Scale { get; set; }
    }

    public sealed class ManipulationVelocities
    {
        public Point LinearVelocity { get; set; }
    }

    public sealed class ManipulationStartedEventArgs : RoutedEventArgs, IHandled
    {
        public bool Handled { get; set; }
        public UIElement ManipulationContainer { get; set; }
        public Point ManipulationOrigin { get; set; }
        public void Complete() { }
    }

    public sealed class ManipulationDeltaEventArgs : RoutedEventArgs, IHandled
    {
        public bool Handled { get; set; }
        public bool IsInertial { get; set; }
        public UIElement ManipulationContainer { get; set; }
        public Point ManipulationOrigin { get; set; }
        public ManipulationDelta CumulativeManipulation { get; set; } = new ManipulationDelta();
        public ManipulationDelta DeltaManipulation { get; set; } = new ManipulationDelta();
        public void Complete() { }
    }

    public sealed class ManipulationCompletedEventArgs : RoutedEventArgs, IHandled
    {
        public bool Handled { get; set; }
        public bool IsInertial { get; set; }
        public UIElement ManipulationContainer { get; set; }
        public Point ManipulationOrigin { get; set; }
        public ManipulationDelta TotalManipulation { get; set; } = new ManipulationDelta();
        public ManipulationVelocities FinalVelocities { get; set; } = new ManipulationVelocities();
    }

    /// <summary>Keyboard focus: the element the host last focused or typed into.</summary>
    public static class FocusManager
    {
        internal static object Focused;
        public static object GetFocusedElement() => Focused;
    }

    public sealed class InputScopeName { public InputScopeNameValue NameValue { get; set; } }
    public sealed class InputScope { public List<InputScopeName> Names { get; } = new List<InputScopeName>(); }
    public enum InputScopeNameValue { Default = 0, Url = 1, EmailSmtpAddress = 5, Number = 29, TelephoneNumber = 32, Text = 49, Search = 50, EmailNameOrAddress = 62 }
}

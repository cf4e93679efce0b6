// Stand-in for the phone platform: System.Windows.Data (Binding, BindingExpression, converters).
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Threading;

namespace System.Windows.Data
{
    public enum BindingMode { OneWay = 1, OneTime = 2, TwoWay = 3 }
    public enum UpdateSourceTrigger { Default = 0, PropertyChanged = 1, Explicit = 3 }
    public enum RelativeSourceMode { TemplatedParent = 1, Self = 2 }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public class RelativeSource
    {
        public RelativeSource() { }
        public RelativeSource(RelativeSourceMode mode) { Mode = mode; }
        public RelativeSourceMode Mode { get; set; }
    }

    public abstract class BindingBase
    {
        public object FallbackValue { get; set; }
        public object TargetNullValue { get; set; }
        public string StringFormat { get; set; }
    }

    public class Binding : BindingBase
    {
        public Binding() { }
        public Binding(string path) { Path = new PropertyPath(path); }
        public PropertyPath Path { get; set; }
        public BindingMode Mode { get; set; } = BindingMode.OneWay;
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public CultureInfo ConverterCulture { get; set; }
        public object Source { get; set; }
        public string ElementName { get; set; }
        public RelativeSource RelativeSource { get; set; }
        public UpdateSourceTrigger UpdateSourceTrigger { get; set; }
        public bool ValidatesOnExceptions { get; set; }
        public bool NotifyOnValidationError { get; set; }
    }

    public static class BindingOperations
    {
        public static BindingExpressionBase SetBinding(DependencyObject target, DependencyProperty dp, BindingBase binding)
            => target.SetBindingExpression(dp, new BindingExpression((Binding)binding));
    }

    public abstract class BindingExpressionBase { }

    /// <summary>A binding at work: follows its path from the source, pushes the value to the target, and back for TwoWay.</summary>
    public sealed class BindingExpression : BindingExpressionBase
    {
        DependencyObject target;
        DependencyProperty targetProperty;
        readonly List<(object obj, Delegate handler)> subscriptions = new List<(object, Delegate)>();
        object leaf;
        PropertyInfo leafProperty;
        bool updating;

        internal BindingExpression(Binding binding) { ParentBinding = binding; }

        public Binding ParentBinding { get; }
        public object DataItem { get; private set; }
        /// <summary>The element that a TemplateBinding's templated parent is (set by the XAML loader).</summary>
        internal DependencyObject TemplatedParent;

        internal void Attach(DependencyObject t, DependencyProperty dp) { target = t; targetProperty = dp; Refresh(); }

        internal void Detach()
        {
            Unsubscribe();
            target = null;
        }

        void Unsubscribe()
        {
            foreach (var (obj, h) in subscriptions)
            {
                if (obj is INotifyPropertyChanged npc) npc.PropertyChanged -= (PropertyChangedEventHandler)h;
                else if (obj is DependencyObject d) d.AnyPropertyChanged -= (Action<DependencyObject, DependencyProperty>)h;
            }
            subscriptions.Clear();
        }

        object Source()
        {
            var b = ParentBinding;
            if (b.Source != null) return b.Source;
            if (b.ElementName != null)
            {
                // up the tree, and on through what a context menu or an attached action takes its DataContext from
                for (var d = target; d != null; d = d.InheritanceParent)
                    if (d is FrameworkElement fe && fe.FindName(b.ElementName) is object found) return found;
                return null;
            }
            if (b.RelativeSource?.Mode == RelativeSourceMode.Self) return target;
            if (b.RelativeSource?.Mode == RelativeSourceMode.TemplatedParent) return TemplatedParent;
            if (targetProperty == FrameworkElement.DataContextProperty) return (target as UIElement)?.ParentObject?.GetValue(FrameworkElement.DataContextProperty);
            return target is FrameworkElement || target.InheritanceParent != null ? target.GetValue(FrameworkElement.DataContextProperty) : null;
        }

        /// <summary>Reads the source again and sets the target.</summary>
        internal void Refresh()
        {
            if (target == null || updating) return;
            Unsubscribe();
            leaf = null; leafProperty = null;
            object value = DataItem = Source();
            bool resolved = value != null || ParentBinding.Source != null;
            string path = ParentBinding.Path?.Path;
            if (!string.IsNullOrEmpty(path) && path != ".")
            {
                var parts = path.Split('.');
                for (int i = 0; i < parts.Length && value != null; i++)
                {
                    string name = parts[i].Trim('(', ')');
                    if (name.Contains(".")) name = name.Substring(name.LastIndexOf('.') + 1);
                    Subscribe(value, name);
                    var (next, prop) = Step(value, name);
                    if (i == parts.Length - 1) { leaf = value; leafProperty = prop; resolved = prop != null; }
                    value = next;
                }
                if (value == null && leafProperty == null) resolved = false;
            }
            object shown = resolved ? Convert(value) : ParentBinding.FallbackValue ?? DependencyProperty.UnsetValue;
            updating = true;
            try
            {
                if (shown == DependencyProperty.UnsetValue) target.SetValueCore(targetProperty, targetProperty.Metadata.DefaultValue);
                else target.SetValueCore(targetProperty, shown);
            }
            finally { updating = false; }
        }

        object Convert(object value)
        {
            var b = ParentBinding;
            if (b.Converter != null) value = b.Converter.Convert(value, targetProperty.PropertyType, b.ConverterParameter, b.ConverterCulture ?? CultureInfo.CurrentCulture);
            if (value == DependencyProperty.UnsetValue) return value;
            if (value == null && b.TargetNullValue != null) value = b.TargetNullValue;
            if (b.StringFormat != null && value != null) value = string.Format(CultureInfo.CurrentCulture, b.StringFormat.Contains("{") ? b.StringFormat : "{0:" + b.StringFormat + "}", value);
            return Xaml.ValueConverter.Convert(value, targetProperty.PropertyType);
        }

        static (object, PropertyInfo) Step(object obj, string name)
        {
            int bracket = name.IndexOf('[');
            string index = null;
            if (bracket >= 0) { index = name.Substring(bracket + 1).TrimEnd(']'); name = name.Substring(0, bracket); }
            PropertyInfo p = null;
            object v = obj;
            if (name.Length > 0)
            {
                p = obj.GetType().GetProperties().FirstOrDefault(x => x.Name == name && x.GetIndexParameters().Length == 0);
                if (p == null) return (null, null);
                v = p.GetValue(obj);
            }
            if (index != null && v != null)
            {
                if (v is IList list && int.TryParse(index, out int i)) v = i < list.Count ? list[i] : null;
                else if (v is IDictionary dict) v = dict.Contains(index) ? dict[index] : null;
                else v = v.GetType().GetProperty("Item")?.GetValue(v, new object[] { index });
            }
            return (v, p);
        }

        void Subscribe(object obj, string name)
        {
            if (obj is INotifyPropertyChanged npc)
            {
                PropertyChangedEventHandler h = (s, e) => { if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name) Target()?.Dispatcher.BeginInvokeOrRun(Refresh); };
                npc.PropertyChanged += h;
                subscriptions.Add((obj, h));
            }
            else if (obj is DependencyObject d)
            {
                Action<DependencyObject, DependencyProperty> h = (s, dp) => { if (dp.Name == name) Refresh(); };
                d.AnyPropertyChanged += h;
                subscriptions.Add((obj, h));
            }
        }

        DependencyObject Target() => target;

        /// <summary>The target is set (TwoWay): the source is not read back meanwhile (a change handler may announce it), then pushed.</summary>
        internal void SetFromTarget(Action set)
        {
            updating = true;
            try { set(); }
            finally { updating = false; }
            TargetChanged();
        }

        /// <summary>The target changed (TwoWay): push unless the binding updates only when asked.</summary>
        internal void TargetChanged()
        {
            if (updating) return;
            if (ParentBinding.UpdateSourceTrigger != UpdateSourceTrigger.Explicit) UpdateSource();
        }

        public void UpdateSource()
        {
            if (target == null || leafProperty == null || !leafProperty.CanWrite || ParentBinding.Mode != BindingMode.TwoWay) return;
            var b = ParentBinding;
            object value = target.GetValue(targetProperty);
            try
            {
                if (b.Converter != null) value = b.Converter.ConvertBack(value, leafProperty.PropertyType, b.ConverterParameter, b.ConverterCulture ?? CultureInfo.CurrentCulture);
                value = Xaml.ValueConverter.Convert(value, leafProperty.PropertyType);
                updating = true;
                leafProperty.SetValue(leaf, value);
            }
            catch (Exception ex) when (b.ValidatesOnExceptions)
            {
                if (b.NotifyOnValidationError) (target as FrameworkElement)?.RaiseBindingValidationError(new ValidationErrorEventArgs { Exception = ex.InnerException ?? ex, OriginalSource = target });
            }
            finally { updating = false; }
        }
    }
}

namespace System.Windows.Threading
{
    internal static class DispatcherRunExtensions
    {
        /// <summary>Runs now when on the UI thread, else posts it there.</summary>
        internal static void BeginInvokeOrRun(this Dispatcher d, Action a)
        {
            if (d.CheckAccess()) a(); else d.BeginInvoke(a);
        }
    }
}

// Stand-in for the phone platform: System.Windows dependency properties (DependencyObject, DependencyProperty, PropertyMetadata).
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);
    public delegate void DependencyPropertyChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e);

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        public DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
        { Property = property; OldValue = oldValue; NewValue = newValue; }
        public DependencyProperty Property { get; }
        public object OldValue { get; }
        public object NewValue { get; }
    }

    public class PropertyMetadata
    {
        public PropertyMetadata() { }
        public PropertyMetadata(object defaultValue) { DefaultValue = defaultValue; }
        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback) { PropertyChangedCallback = propertyChangedCallback; }
        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback) { DefaultValue = defaultValue; PropertyChangedCallback = propertyChangedCallback; }
        public object DefaultValue { get; set; }
        public PropertyChangedCallback PropertyChangedCallback { get; set; }
        /// <summary>Value taken from the parent element when not set locally (DataContext).</summary>
        internal bool Inherits { get; set; }
    }

    public sealed class DependencyProperty
    {
        static readonly Dictionary<(Type, string), DependencyProperty> registry = new Dictionary<(Type, string), DependencyProperty>();
        public static readonly object UnsetValue = new object();

        DependencyProperty(string name, Type propertyType, Type ownerType, PropertyMetadata metadata, bool attached)
        {
            Name = name; PropertyType = propertyType; OwnerType = ownerType; IsAttached = attached;
            Metadata = metadata ?? new PropertyMetadata();
            if (Metadata.DefaultValue == null && propertyType.IsValueType && Nullable.GetUnderlyingType(propertyType) == null)
                Metadata.DefaultValue = Activator.CreateInstance(propertyType);
        }

        public string Name { get; }
        public Type PropertyType { get; }
        public Type OwnerType { get; }
        internal bool IsAttached { get; }
        internal PropertyMetadata Metadata { get; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
            => Add(new DependencyProperty(name, propertyType, ownerType, typeMetadata, false));
        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
            => Add(new DependencyProperty(name, propertyType, ownerType, defaultMetadata, true));

        static DependencyProperty Add(DependencyProperty dp)
        {
            lock (registry) registry[(dp.OwnerType, dp.Name)] = dp;
            return dp;
        }

        /// <summary>The property of that name declared on the type or its bases (runs their static constructors first), or held in their static NameProperty field (registered with another owner).</summary>
        internal static DependencyProperty Find(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                lock (registry) if (registry.TryGetValue((t, name), out var dp)) return dp;
                if (t.GetField(name + "Property", Reflection.BindingFlags.Public | Reflection.BindingFlags.Static | Reflection.BindingFlags.DeclaredOnly)?.GetValue(null) is DependencyProperty field) return field;
            }
            return null;
        }

        public override string ToString() => OwnerType.Name + "." + Name;
    }

    public abstract class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();
        internal readonly Dictionary<DependencyProperty, BindingExpression> Bindings = new Dictionary<DependencyProperty, BindingExpression>();

        /// <summary>Raised after any property's effective value changed (binding sources listen to it).</summary>
        internal event Action<DependencyObject, DependencyProperty> AnyPropertyChanged;

        public Dispatcher Dispatcher => UiThread.Default.Dispatcher;
        public bool CheckAccess() => Dispatcher.CheckAccess();

        /// <summary>The element that inherited values (DataContext) come from.</summary>
        internal virtual DependencyObject InheritanceParent => null;

        public object GetValue(DependencyProperty dp)
        {
            if (values.TryGetValue(dp, out var v)) return v;
            if (dp.Metadata.Inherits && InheritanceParent != null) return InheritanceParent.GetValue(dp);
            return dp.Metadata.DefaultValue;
        }

        internal bool HasLocalValue(DependencyProperty dp) => values.ContainsKey(dp);

        public void SetValue(DependencyProperty dp, object value)
        {
            if (value is BindingExpression be) { SetBindingExpression(dp, be); return; }
            if (Bindings.TryGetValue(dp, out var binding))
            {
                if (binding.ParentBinding.Mode == BindingMode.TwoWay) { binding.SetFromTarget(() => SetValueCore(dp, value)); return; }
                binding.Detach(); Bindings.Remove(dp);
            }
            SetValueCore(dp, value);
        }

        /// <summary>Sets the local value without touching a binding (used by bindings, styles and animations).</summary>
        internal void SetValueCore(DependencyProperty dp, object value)
        {
            value = Xaml.ValueConverter.Convert(value, dp.PropertyType);
            object old = GetValue(dp);
            values[dp] = value;
            if (!Equals(old, value)) Changed(dp, old, value);
        }

        public void ClearValue(DependencyProperty dp)
        {
            if (Bindings.TryGetValue(dp, out var binding)) { binding.Detach(); Bindings.Remove(dp); }
            if (!values.ContainsKey(dp)) return;
            object old = GetValue(dp);
            values.Remove(dp);
            object now = GetValue(dp);
            if (!Equals(old, now)) Changed(dp, old, now);
        }

        void Changed(DependencyProperty dp, object old, object now)
        {
            var e = new DependencyPropertyChangedEventArgs(dp, old, now);
            OnPropertyChangedCore(e);
            dp.Metadata.PropertyChangedCallback?.Invoke(this, e);
            AnyPropertyChanged?.Invoke(this, dp);
        }

        internal virtual void OnPropertyChangedCore(DependencyPropertyChangedEventArgs e) { }

        internal void RaiseInheritedChanged(DependencyProperty dp, object old, object now)
        {
            if (!values.ContainsKey(dp) && !Equals(old, now)) Changed(dp, old, now);
        }

        internal BindingExpression SetBindingExpression(DependencyProperty dp, BindingExpression be)
        {
            if (Bindings.TryGetValue(dp, out var old)) old.Detach();
            Bindings[dp] = be;
            be.Attach(this, dp);
            return be;
        }

        internal void RefreshBindings()
        {
            foreach (var b in Bindings.Values.ToList()) b.Refresh();
        }
    }

    /// <summary>The path of a bound or animated property.</summary>
    public sealed class PropertyPath
    {
        public PropertyPath(string path, params object[] pathParameters) { Path = path; PathParameters = pathParameters; }
        public PropertyPath(object parameter) { Path = parameter is DependencyProperty dp ? dp.Name : parameter?.ToString(); Property = parameter as DependencyProperty; }
        public string Path { get; }
        internal object[] PathParameters { get; }
        internal DependencyProperty Property { get; }
    }
}

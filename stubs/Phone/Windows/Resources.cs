// Stand-in for the phone platform: System.Windows resources, styles, templates and visual states.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace System.Windows
{
    /// <summary>Keyed resources; looks in its merged dictionaries when it lacks a key.</summary>
    public class ResourceDictionary : DependencyObject, IDictionary<object, object>, IDictionary
    {
        readonly Dictionary<object, object> items = new Dictionary<object, object>();
        Uri source;
        internal FrameworkElement Owner;

        public Collection<ResourceDictionary> MergedDictionaries { get; } = new Collection<ResourceDictionary>();

        /// <summary>Loads the dictionary's XAML from the program's resources.</summary>
        public Uri Source
        {
            get => source;
            set { source = value; if (value != null) Xaml.XamlLoader.LoadInto(this, value); }
        }

        /// <summary>The application's dictionary: it falls back to the phone's theme resources.</summary>
        internal bool WithTheme;

        internal bool TryFind(object key, out object value)
        {
            if (items.TryGetValue(key, out value)) return true;
            for (int i = MergedDictionaries.Count - 1; i >= 0; i--) if (MergedDictionaries[i].TryFind(key, out value)) return true;
            return WithTheme && PhoneTheme.Resources.TryFind(key, out value);
        }

        public object this[object key]
        {
            get => TryFind(key, out var v) ? v : null;
            set => items[key] = value;
        }
        public void Add(object key, object value) => items.Add(key, value);
        public bool Contains(object key) => TryFind(key, out _);
        public bool ContainsKey(object key) => Contains(key);
        public bool Remove(object key) => items.Remove(key);
        public void Clear() => items.Clear();
        public int Count => items.Count;
        public bool TryGetValue(object key, out object value) => TryFind(key, out value);
        public ICollection<object> Keys => items.Keys;
        public ICollection<object> Values => items.Values;
        public bool IsReadOnly => false;
        public void Add(KeyValuePair<object, object> item) => Add(item.Key, item.Value);
        public bool Contains(KeyValuePair<object, object> item) => items.Contains(item);
        public void CopyTo(KeyValuePair<object, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<object, object>>)items).CopyTo(array, arrayIndex);
        public bool Remove(KeyValuePair<object, object> item) => items.Remove(item.Key);
        public IEnumerator<KeyValuePair<object, object>> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
        bool IDictionary.IsFixedSize => false;
        ICollection IDictionary.Keys => items.Keys;
        ICollection IDictionary.Values => items.Values;
        void IDictionary.Remove(object key) => items.Remove(key);
        IDictionaryEnumerator IDictionary.GetEnumerator() => items.GetEnumerator();
        void ICollection.CopyTo(Array array, int index) => ((ICollection)items).CopyTo(array, index);
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => items;
    }

    public abstract class SetterBase : DependencyObject { }

    public sealed class Setter : SetterBase
    {
        public Setter() { }
        public Setter(DependencyProperty property, object value) { Property = property; Value = value; }
        public DependencyProperty Property { get; set; }
        public object Value { get; set; }
        /// <summary>Property named in XAML whose owner was unknown at load time.</summary>
        internal string PropertyName;
    }

    public sealed class SetterBaseCollection : Collection<SetterBase> { }

    [ContentProperty("Setters")]
    public sealed class Style : DependencyObject
    {
        public Style() { }
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; set; }
        public Style BasedOn { get; set; }
        public SetterBaseCollection Setters { get; } = new SetterBaseCollection();

        /// <summary>Sets each setter's value on the element where it has no value of its own.</summary>
        internal void ApplyTo(DependencyObject d)
        {
            BasedOn?.ApplyTo(d);
            foreach (var s in Setters.OfType<Setter>())
            {
                var dp = s.Property ?? (s.PropertyName == null ? null : Xaml.XamlLoader.FindProperty(d.GetType(), s.PropertyName));
                if (dp == null || d.HasLocalValue(dp) && !appliedBy.Contains((d, dp))) continue;
                d.SetValueCore(dp, Xaml.ValueConverter.Convert(s.Value, dp.PropertyType));
                appliedBy.Add((d, dp));
            }
        }
        readonly HashSet<(DependencyObject, DependencyProperty)> appliedBy = new HashSet<(DependencyObject, DependencyProperty)>();
    }

    /// <summary>A piece of XAML kept to build an element tree when asked.</summary>
    public abstract class FrameworkTemplate : DependencyObject
    {
        internal Xaml.XamlTemplateContent Content;
        internal UIElement Build(DependencyObject templatedParent) => Content?.Build(templatedParent);
    }

    [ContentProperty("VisualTree")]
    public class DataTemplate : FrameworkTemplate
    {
        public DependencyObject LoadContent() => Build(null);
    }

    public class VisualStateChangedEventArgs : EventArgs
    {
        public VisualState OldState { get; set; }
        public VisualState NewState { get; set; }
        public Control Control { get; set; }
    }

    [ContentProperty("States")]
    public sealed class VisualStateGroup : DependencyObject
    {
        public string Name { get; set; }
        public IList States { get; } = new List<VisualState>();
        public IList Transitions { get; } = new List<VisualTransition>();
        public VisualState CurrentState { get; internal set; }
        public event EventHandler<VisualStateChangedEventArgs> CurrentStateChanging;
        public event EventHandler<VisualStateChangedEventArgs> CurrentStateChanged;
        internal void RaiseChanging(VisualStateChangedEventArgs e) => CurrentStateChanging?.Invoke(this, e);
        internal void RaiseChanged(VisualStateChangedEventArgs e) => CurrentStateChanged?.Invoke(this, e);
    }

    [ContentProperty("Storyboard")]
    public sealed class VisualState : DependencyObject
    {
        public string Name { get; set; }
        public Storyboard Storyboard { get; set; }
    }

    [ContentProperty("Storyboard")]
    public sealed class VisualTransition : DependencyObject
    {
        public string From { get; set; }
        public string To { get; set; }
        public Storyboard Storyboard { get; set; }
    }

    /// <summary>Moves a control between the visual states declared on its template or content root.</summary>
    public class VisualStateManager : DependencyObject
    {
        public static readonly DependencyProperty VisualStateGroupsProperty = DependencyProperty.RegisterAttached("VisualStateGroups", typeof(IList), typeof(VisualStateManager), null);
        public static readonly DependencyProperty CustomVisualStateManagerProperty = DependencyProperty.RegisterAttached("CustomVisualStateManager", typeof(VisualStateManager), typeof(VisualStateManager), null);

        public static IList GetVisualStateGroups(FrameworkElement obj)
        {
            var list = (IList)obj.GetValue(VisualStateGroupsProperty);
            if (list == null) obj.SetValue(VisualStateGroupsProperty, list = new Collection<VisualStateGroup>());
            return list;
        }
        public static VisualStateManager GetCustomVisualStateManager(FrameworkElement obj) => (VisualStateManager)obj.GetValue(CustomVisualStateManagerProperty);

        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            if (control == null) return false;
            control.ApplyTemplate();
            var root = control.TemplateRoot ?? (control as UserControl)?.Content as FrameworkElement ?? control;
            foreach (VisualStateGroup group in GetVisualStateGroups(root))
            {
                var state = group.States.OfType<VisualState>().FirstOrDefault(s => s.Name == stateName);
                if (state == null) continue;
                var custom = GetCustomVisualStateManager(root);
                return custom != null ? custom.GoToStateCore(control, root, stateName, group, state, useTransitions)
                    : GoTo(control, root, group, state);
            }
            return false;
        }

        protected virtual bool GoToStateCore(Control control, FrameworkElement templateRoot, string stateName, VisualStateGroup group, VisualState state, bool useTransitions)
            => GoTo(control, templateRoot, group, state);

        static bool GoTo(Control control, FrameworkElement root, VisualStateGroup group, VisualState state)
        {
            if (group.CurrentState == state) return true;
            var e = new VisualStateChangedEventArgs { OldState = group.CurrentState, NewState = state, Control = control };
            group.RaiseChanging(e);
            group.CurrentState?.Storyboard?.Stop();
            group.CurrentState = state;
            state.Storyboard?.BeginIn(root);
            group.RaiseChanged(e);
            return true;
        }
    }
}

namespace System.Windows.Controls
{
    public sealed class ItemsPanelTemplate : FrameworkTemplate { }

    [ContentProperty("VisualTree")]
    public sealed class ControlTemplate : FrameworkTemplate
    {
        public Type TargetType { get; set; }
        internal UIElement LoadContent(Control templatedParent) => Build(templatedParent);
    }
}

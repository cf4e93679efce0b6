// Stand-in for the Blend SDK: System.Windows.Interactivity (behaviors and triggers attached to elements).
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Markup;

namespace System.Windows.Interactivity
{
    public interface IAttachedObject
    {
        DependencyObject AssociatedObject { get; }
        void Attach(DependencyObject dependencyObject);
        void Detach();
    }

    public abstract class Behavior : DependencyObject, IAttachedObject
    {
        public DependencyObject AssociatedObject { get; private set; }
        public void Attach(DependencyObject dependencyObject) { AssociatedObject = dependencyObject; OnAttached(); }
        internal override DependencyObject InheritanceParent => AssociatedObject;
        public void Detach() { OnDetaching(); AssociatedObject = null; }
        protected virtual void OnAttached() { }
        protected virtual void OnDetaching() { }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected new T AssociatedObject => (T)base.AssociatedObject;
    }

    public abstract class TriggerAction : DependencyObject, IAttachedObject
    {
        public DependencyObject AssociatedObject { get; private set; }
        public bool IsEnabled { get; set; } = true;
        public void Attach(DependencyObject dependencyObject) { AssociatedObject = dependencyObject; OnAttached(); }
        internal override DependencyObject InheritanceParent => AssociatedObject;
        public void Detach() { OnDetaching(); AssociatedObject = null; }
        protected virtual void OnAttached() { }
        protected virtual void OnDetaching() { }
        internal void CallInvoke(object parameter) { if (IsEnabled) Invoke(parameter); }
        protected abstract void Invoke(object parameter);
    }

    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected new T AssociatedObject => (T)base.AssociatedObject;
    }

    /// <summary>Items attached to an element: attaching as they are added, detaching as they are removed.</summary>
    public class AttachedCollection<T> : Collection<T> where T : IAttachedObject
    {
        internal DependencyObject Owner;
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); if (Owner != null) item.Attach(Owner); }
        protected override void RemoveItem(int index) { var item = this[index]; base.RemoveItem(index); if (Owner != null) item.Detach(); }
        protected override void ClearItems() { foreach (var i in this.ToList()) if (Owner != null) i.Detach(); base.ClearItems(); }
    }

    public sealed class BehaviorCollection : AttachedCollection<Behavior> { }
    public sealed class TriggerCollection : AttachedCollection<TriggerBase> { }
    public sealed class TriggerActionCollection : AttachedCollection<TriggerAction> { }

    [ContentProperty("Actions")]
    public abstract class TriggerBase : DependencyObject, IAttachedObject
    {
        protected TriggerBase() { Actions = new TriggerActionCollection(); }
        public DependencyObject AssociatedObject { get; private set; }
        public TriggerActionCollection Actions { get; }
        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            Actions.Owner = dependencyObject;
            foreach (var a in Actions) a.Attach(dependencyObject);
            OnAttached();
            RefreshBindings();
        }
        internal override DependencyObject InheritanceParent => AssociatedObject;
        public void Detach() { OnDetaching(); foreach (var a in Actions) a.Detach(); AssociatedObject = null; }
        protected virtual void OnAttached() { }
        protected virtual void OnDetaching() { }
        /// <summary>Each action runs with its bindings as they read now that the element is in the tree.</summary>
        protected void InvokeActions(object parameter) { foreach (var a in Actions.ToList()) { a.RefreshBindings(); a.CallInvoke(parameter); } }
    }

    /// <summary>Runs its actions when the associated object raises the named event.</summary>
    public class EventTrigger : TriggerBase
    {
        Delegate handler;
        EventInfo evt;
        public EventTrigger() { }
        public EventTrigger(string eventName) { EventName = eventName; }
        public string EventName { get; set; } = "Loaded";

        protected override void OnAttached()
        {
            evt = AssociatedObject.GetType().GetEvent(EventName);
            if (evt == null) return;
            var invoke = evt.EventHandlerType.GetMethod("Invoke");
            var ps = invoke.GetParameters().Select(p => Linq.Expressions.Expression.Parameter(p.ParameterType)).ToArray();
            var call = Linq.Expressions.Expression.Call(Linq.Expressions.Expression.Constant(this), typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance), Linq.Expressions.Expression.Convert(ps[1], typeof(object)));
            handler = Linq.Expressions.Expression.Lambda(evt.EventHandlerType, call, ps).Compile();
            evt.AddEventHandler(AssociatedObject, handler);
        }

        protected override void OnDetaching() { if (evt != null && handler != null) evt.RemoveEventHandler(AssociatedObject, handler); }
        void OnEvent(object args) => InvokeActions(args);
    }

    public sealed class InvokeCommandAction : TriggerAction<DependencyObject>
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(InvokeCommandAction), null);
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(InvokeCommandAction), null);
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        protected override void Invoke(object parameter)
        {
            if (Command != null && Command.CanExecute(CommandParameter)) Command.Execute(CommandParameter);
        }
    }

    public static class Interaction
    {
        static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), null);
        static readonly DependencyProperty TriggersProperty = DependencyProperty.RegisterAttached("ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), null);

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var c = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (c == null) obj.SetValue(BehaviorsProperty, c = new BehaviorCollection { Owner = obj });
            return c;
        }

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            var c = (TriggerCollection)obj.GetValue(TriggersProperty);
            if (c == null) obj.SetValue(TriggersProperty, c = new TriggerCollection { Owner = obj });
            return c;
        }
    }
}

namespace Microsoft.Expression.Interactivity.Core
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interactivity;

    /// <summary>Runs its actions when its bound value (read through the associated element's DataContext) equals Value.</summary>
    public class DataTrigger : TriggerBase
    {
        public static readonly DependencyProperty BindingProperty = DependencyProperty.Register("Binding", typeof(object), typeof(DataTrigger), new PropertyMetadata((d, e) => ((DataTrigger)d).Evaluate()));
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(DataTrigger), new PropertyMetadata((d, e) => ((DataTrigger)d).Evaluate()));
        public object Binding { get => GetValue(BindingProperty); set => SetValue(BindingProperty, value); }
        public object Value { get => GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

        protected override void OnAttached()
        {
            AssociatedObject.AnyPropertyChanged += OnAssociatedChanged;
        }
        protected override void OnDetaching() => AssociatedObject.AnyPropertyChanged -= OnAssociatedChanged;
        void OnAssociatedChanged(DependencyObject d, DependencyProperty dp) { if (dp == FrameworkElement.DataContextProperty) RefreshBindings(); }

        void Evaluate()
        {
            if (AssociatedObject != null && Binding != null && Equals(Binding.ToString(), Value?.ToString())) InvokeActions(Binding);
        }
    }

    /// <summary>Moves the nearest control around the associated element that has the state into it.</summary>
    public class GoToStateAction : TriggerAction<FrameworkElement>
    {
        public string StateName { get; set; }
        public bool UseTransitions { get; set; } = true;

        protected override void Invoke(object parameter)
        {
            foreach (var u in AssociatedObject.AncestorsAndSelf())
                if (u is Control c && VisualStateManager.GoToState(c, StateName, UseTransitions)) return;
        }
    }
}

// Stand-in for the phone platform: Microsoft.Phone.Controls Pivot, Panorama, LongListSelector and the phone toolkit's controls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Microsoft.Phone.Controls
{
    public class PivotItemEventArgs : EventArgs
    {
        public PivotItemEventArgs() { }
        public PivotItemEventArgs(PivotItem item) { Item = item; }
        public PivotItem Item { get; }
    }

    public class PivotItem : ContentControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(PivotItem), null);
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public new DependencyObject GetTemplateChild(string childName) => base.GetTemplateChild(childName);
    }

    /// <summary>Pages of items side by side, one selected (the first once it is loaded); selecting one raises the loading/loaded events.</summary>
    public class Pivot : Selector
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(object), typeof(Pivot), new PropertyMetadata((d, e) => { var p = (Pivot)d; p.RemoveChild(e.OldValue as UIElement); p.AddChild(e.NewValue as UIElement); }));
        public static readonly DependencyProperty HeaderTemplateProperty = DependencyProperty.Register("HeaderTemplate", typeof(DataTemplate), typeof(Pivot), null);
        public static readonly DependencyProperty TitleTemplateProperty = DependencyProperty.Register("TitleTemplate", typeof(DataTemplate), typeof(Pivot), null);
        public object Title { get => GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }
        public DataTemplate TitleTemplate { get => (DataTemplate)GetValue(TitleTemplateProperty); set => SetValue(TitleTemplateProperty, value); }
        public bool IsLocked { get; set; }
        public event EventHandler<PivotItemEventArgs> LoadingPivotItem;
        public event EventHandler<PivotItemEventArgs> LoadedPivotItem;
        public event EventHandler<PivotItemEventArgs> UnloadingPivotItem;
        public event EventHandler<PivotItemEventArgs> UnloadedPivotItem;

        protected override bool IsItemItsOwnContainerOverride(object item) => item is PivotItem;
        protected override DependencyObject GetContainerForItemOverride() => new PivotItem();
        /// <summary>The title (an element) above the items.</summary>
        internal override IEnumerable<UIElement> VisualChildren => Title is UIElement title ? base.VisualChildren.Prepend(title) : base.VisualChildren;

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (IsLoadedRaised && SelectedIndex < 0 && Items.Count > 0) SelectedIndex = 0;
        }

        internal override void OnLoadedCore()
        {
            if (SelectedIndex < 0 && Items.Count > 0) SelectedIndex = 0;
            base.OnLoadedCore();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            foreach (var old in e.RemovedItems) { var c = ContainerFromItem(old) as PivotItem; UnloadingPivotItem?.Invoke(this, new PivotItemEventArgs(c)); UnloadedPivotItem?.Invoke(this, new PivotItemEventArgs(c)); }
            foreach (var now in e.AddedItems) { var c = ContainerFromItem(now) as PivotItem; LoadingPivotItem?.Invoke(this, new PivotItemEventArgs(c)); LoadedPivotItem?.Invoke(this, new PivotItemEventArgs(c)); }
            base.OnSelectionChanged(e);
        }
    }

    public class PanoramaItem : ContentControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(PanoramaItem), null);
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public Orientation Orientation { get; set; }
    }

    public class Panorama : Selector
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(object), typeof(Panorama), null);
        public object Title { get => GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        protected override bool IsItemItsOwnContainerOverride(object item) => item is PanoramaItem;
        protected override DependencyObject GetContainerForItemOverride() => new PanoramaItem();
    }

    public enum LongListSelectorItemKind { Item, GroupHeader, GroupFooter, ListHeader, ListFooter }

    public class ItemRealizationEventArgs : EventArgs
    {
        public ItemRealizationEventArgs(ContentPresenter container, LongListSelectorItemKind kind) { Container = container; ItemKind = kind; }
        public ContentPresenter Container { get; }
        public LongListSelectorItemKind ItemKind { get; }
    }

    /// <summary>A long list: every item is realized at once (no virtualization), raising ItemRealized for each.</summary>
    public class LongListSelector : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IList), typeof(LongListSelector), new PropertyMetadata((d, e) => ((LongListSelector)d).Realize()));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(LongListSelector), new PropertyMetadata((d, e) => ((LongListSelector)d).Realize()));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(LongListSelector), new PropertyMetadata((d, e) => ((LongListSelector)d).SelectionChanged?.Invoke(d, new SelectionChangedEventArgs(e.OldValue == null ? new List<object>() : new List<object> { e.OldValue }, e.NewValue == null ? new List<object>() : new List<object> { e.NewValue }))));
        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public object ListHeader { get; set; }
        public object ListFooter { get; set; }
        public event SelectionChangedEventHandler SelectionChanged;
        public event EventHandler<ItemRealizationEventArgs> ItemRealized;
        public event EventHandler<ItemRealizationEventArgs> ItemUnrealized;

        readonly List<ContentPresenter> containers = new List<ContentPresenter>();

        void Realize()
        {
            foreach (var c in containers) { RemoveChild(c); ItemUnrealized?.Invoke(this, new ItemRealizationEventArgs(c, LongListSelectorItemKind.Item)); }
            containers.Clear();
            if (ItemsSource is System.Collections.Specialized.INotifyCollectionChanged n && !listening.Contains(n)) { listening.Add(n); n.CollectionChanged += (s, e) => { if (s == ItemsSource) Realize(); }; }
            foreach (var item in (IEnumerable)ItemsSource ?? new object[0])
            {
                var c = new ContentPresenter { ContentTemplate = ItemTemplate, Content = item, DataContext = item };
                containers.Add(c);
                AddChild(c);
                ItemRealized?.Invoke(this, new ItemRealizationEventArgs(c, LongListSelectorItemKind.Item));
            }
        }
        readonly List<System.Collections.Specialized.INotifyCollectionChanged> listening = new List<System.Collections.Specialized.INotifyCollectionChanged>();

        public void ScrollTo(object item) { }
        internal override IEnumerable<UIElement> VisualChildren => base.VisualChildren.Concat(containers);
    }

    /// <summary>A list whose items are picked several at a time: every item is realized at once; in selection mode a tap on an item adds it to SelectedItems or takes it out.</summary>
    public class LongListMultiSelector : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IList), typeof(LongListMultiSelector), new PropertyMetadata((d, e) => ((LongListMultiSelector)d).Realize()));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(LongListMultiSelector), new PropertyMetadata((d, e) => ((LongListMultiSelector)d).Realize()));
        public static readonly DependencyProperty IsSelectionEnabledProperty = DependencyProperty.Register("IsSelectionEnabled", typeof(bool), typeof(LongListMultiSelector),
            new PropertyMetadata((d, e) => ((LongListMultiSelector)d).IsSelectionEnabledChanged?.Invoke(d, e)));
        /// <summary>Keeps selection mode on (set true, it turns IsSelectionEnabled on).</summary>
        public static readonly DependencyProperty EnforceIsSelectionEnabledProperty = DependencyProperty.Register("EnforceIsSelectionEnabled", typeof(bool), typeof(LongListMultiSelector),
            new PropertyMetadata((d, e) => { if ((bool)e.NewValue) ((LongListMultiSelector)d).IsSelectionEnabled = true; }));
        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public bool IsSelectionEnabled { get => (bool)GetValue(IsSelectionEnabledProperty); set => SetValue(IsSelectionEnabledProperty, value); }
        public bool EnforceIsSelectionEnabled { get => (bool)GetValue(EnforceIsSelectionEnabledProperty); set => SetValue(EnforceIsSelectionEnabledProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public IList SelectedItems { get; } = new List<object>();
        public event SelectionChangedEventHandler SelectionChanged;
        public event DependencyPropertyChangedEventHandler IsSelectionEnabledChanged;

        readonly List<LongListMultiSelectorItem> containers = new List<LongListMultiSelectorItem>();
        readonly List<System.Collections.Specialized.INotifyCollectionChanged> listening = new List<System.Collections.Specialized.INotifyCollectionChanged>();

        void Realize()
        {
            foreach (var c in containers) RemoveChild(c);
            containers.Clear();
            if (ItemsSource is System.Collections.Specialized.INotifyCollectionChanged n && !listening.Contains(n)) { listening.Add(n); n.CollectionChanged += (s, e) => { if (s == ItemsSource) Realize(); }; }
            foreach (var item in (IEnumerable)ItemsSource ?? new object[0])
            {
                var c = new LongListMultiSelectorItem { ContentTemplate = ItemTemplate, Content = item, DataContext = item };
                containers.Add(c);
                AddChild(c);
            }
        }

        /// <summary>A tap on an item's container, in selection mode: the item is added to the selection, or taken out of it.</summary>
        internal void Toggle(LongListMultiSelectorItem container)
        {
            if (!IsSelectionEnabled) return;
            var item = container.Content;
            var changed = new List<object> { item };
            if (SelectedItems.Contains(item)) { SelectedItems.Remove(item); SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(changed, new List<object>())); }
            else { SelectedItems.Add(item); SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(new List<object>(), changed)); }
        }

        internal override IEnumerable<UIElement> VisualChildren => base.VisualChildren.Concat(containers);
    }

    /// <summary>The container of one item of a LongListMultiSelector; a tap picks its item or unpicks it.</summary>
    public class LongListMultiSelectorItem : ContentControl
    {
        protected internal override void OnTap(GestureEventArgs e) { (ParentObject as LongListMultiSelector)?.Toggle(this); }
    }

    // ---- phone toolkit controls ----

    public class DateTimeValueChangedEventArgs : EventArgs
    {
        public DateTimeValueChangedEventArgs(DateTime? oldDateTime, DateTime? newDateTime) { OldDateTime = oldDateTime; NewDateTime = newDateTime; }
        public DateTime? OldDateTime { get; }
        public DateTime? NewDateTime { get; }
    }

    public class DateTimePickerBase : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(DateTime?), typeof(DateTimePickerBase), new PropertyMetadata((d, e) => ((DateTimePickerBase)d).ValueChanged?.Invoke(d, new DateTimeValueChangedEventArgs((DateTime?)e.OldValue, (DateTime?)e.NewValue))));
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(DateTimePickerBase), null);
        public DateTime? Value { get => (DateTime?)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public Uri PickerPageUri { get; set; }
        public event EventHandler<DateTimeValueChangedEventArgs> ValueChanged;
    }

    public class DatePicker : DateTimePickerBase { }
    public class TimePicker : DateTimePickerBase { }

    /// <summary>The page a date or time picker opens.</summary>
    public abstract class DateTimePickerPageBase : PhoneApplicationPage, Primitives.IDateTimePickerPage
    {
        public DateTime? Value { get; set; }
        public void SetFlowDirection(FlowDirection flowDirection) => FlowDirection = flowDirection;
    }

    public class DatePickerPage : DateTimePickerPageBase { }
    public class TimePickerPage : DateTimePickerPageBase { }

    public class ToggleSwitch : ContentControl
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleSwitch), new PropertyMetadata(false, (d, e) => ((ToggleSwitch)d).RaiseChecked((bool?)e.NewValue)));
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(ToggleSwitch), null);
        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public DataTemplate HeaderTemplate { get; set; }
        public event EventHandler<RoutedEventArgs> Checked;
        public event EventHandler<RoutedEventArgs> Unchecked;
        public event EventHandler<RoutedEventArgs> Indeterminate;
        public event EventHandler<RoutedEventArgs> Click;

        /// <summary>A tap flips the switch.</summary>
        protected internal override void OnTap(GestureEventArgs e)
        {
            if (!IsEnabled) return;
            IsChecked = IsChecked != true;
            Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
        }

        void RaiseChecked(bool? value)
        {
            var e = new RoutedEventArgs { OriginalSource = this };
            if (value == true) Checked?.Invoke(this, e); else if (value == false) Unchecked?.Invoke(this, e); else Indeterminate?.Invoke(this, e);
        }
    }

    public class PhoneTextBox : TextBox
    {
        public static readonly DependencyProperty HintProperty = DependencyProperty.Register("Hint", typeof(string), typeof(PhoneTextBox), null);
        public static readonly DependencyProperty ActionIconProperty = DependencyProperty.Register("ActionIcon", typeof(ImageSource), typeof(PhoneTextBox), null);
        public string Hint { get => (string)GetValue(HintProperty); set => SetValue(HintProperty, value); }
        public ImageSource ActionIcon { get => (ImageSource)GetValue(ActionIconProperty); set => SetValue(ActionIconProperty, value); }
    }

    public class MenuItem : HeaderedItemsControl
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(MenuItem), null);
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(MenuItem), null);
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public event RoutedEventHandler Click;

        /// <summary>A tap on the item clicks it, runs its command and closes its menu.</summary>
        protected internal override void OnTap(GestureEventArgs e)
        {
            if (!IsEnabled) return;
            Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            if (Command != null && Command.CanExecute(CommandParameter)) Command.Execute(CommandParameter);
            if (ParentObject is ContextMenu menu) menu.IsOpen = false;
        }
    }

    public class HeaderedItemsControl : ItemsControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(HeaderedItemsControl), null);
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public DataTemplate HeaderTemplate { get; set; }
    }

    public class ContextMenu : ItemsControl
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(ContextMenu), new PropertyMetadata(false, (d, e) => ((ContextMenu)d).OpenChanged((bool)e.NewValue)));
        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
        public DependencyObject Owner { get; internal set; }
        /// <summary>The menu takes its owner's DataContext.</summary>
        internal override DependencyObject InheritanceParent => base.InheritanceParent ?? Owner;
        public event RoutedEventHandler Opened;
        public event RoutedEventHandler Closed;
        void OpenChanged(bool open)
        {
            var e = new RoutedEventArgs { OriginalSource = this };
            // an opened menu shows over its owner: its items' bindings read the owner's context and names
            if (open) InheritedContextChanged();
            if (open) Opened?.Invoke(this, e); else Closed?.Invoke(this, e);
        }
    }

    /// <summary>The context menu of an element (opened by a hold gesture).</summary>
    public static class ContextMenuService
    {
        public static readonly DependencyProperty ContextMenuProperty = DependencyProperty.RegisterAttached("ContextMenu", typeof(ContextMenu), typeof(ContextMenuService), new PropertyMetadata((d, e) =>
        {
            if (e.NewValue is ContextMenu m) m.Owner = d;
            if (d is UIElement u && e.OldValue == null) u.Hold += (s, g) => { var menu = GetContextMenu((DependencyObject)s); if (menu != null) menu.IsOpen = true; };
        }));
        public static ContextMenu GetContextMenu(DependencyObject element) => (ContextMenu)element.GetValue(ContextMenuProperty);
        public static void SetContextMenu(DependencyObject element, ContextMenu value) => element.SetValue(ContextMenuProperty, value);
    }

    /// <summary>The tilt on touch: only the settings are kept (nothing is drawn).</summary>
    public static class TiltEffect
    {
        public static readonly DependencyProperty IsTiltEnabledProperty = DependencyProperty.RegisterAttached("IsTiltEnabled", typeof(bool), typeof(TiltEffect), null);
        public static List<Type> TiltableItems { get; } = new List<Type> { typeof(ButtonBase), typeof(ListBoxItem) };
        public static void SetIsTiltEnabled(DependencyObject source, bool value) => source.SetValue(IsTiltEnabledProperty, value);
    }

    public class WrapPanel : Panel
    {
        public Orientation Orientation { get; set; } = Orientation.Horizontal;
    }

    public class PerformanceProgressBar : ProgressBar { }

    /// <summary>Toolkit gesture arguments (the toolkit's own base class is left out: its name is the platform's GestureEventArgs).</summary>
    public class DragDeltaGestureEventArgs : EventArgs
    {
        public bool Handled { get; set; }
        public double HorizontalChange { get; set; }
        public double VerticalChange { get; set; }
        public Orientation Direction { get; set; }
    }

    public class FlickGestureEventArgs : EventArgs
    {
        public bool Handled { get; set; }
        public double HorizontalVelocity { get; set; }
        public double VerticalVelocity { get; set; }
        public double Angle { get; set; }
        public Orientation Direction { get; set; }
    }
}

namespace Microsoft.Phone.Controls.Primitives
{
    public interface IDateTimePickerPage
    {
        DateTime? Value { get; set; }
        void SetFlowDirection(FlowDirection flowDirection);
    }
}

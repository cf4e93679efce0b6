// Stand-in for the phone toolkit library: page transitions, the transition frame, the list picker and the looping selector's data source.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Navigation;

namespace Microsoft.Phone.Controls
{
    public enum SlideTransitionMode { SlideUpFadeIn, SlideUpFadeOut, SlideDownFadeIn, SlideDownFadeOut, SlideLeftFadeIn, SlideLeftFadeOut, SlideRightFadeIn, SlideRightFadeOut }
    public enum SwivelTransitionMode { FrontIn, FrontOut, BackIn, BackOut, ForwardIn, ForwardOut, BackwardIn, BackwardOut, FullScreenIn, FullScreenOut }
    public enum TurnstileTransitionMode { ForwardIn, ForwardOut, BackwardIn, BackwardOut }
    public enum RotateTransitionMode { In90Clockwise, In90Counterclockwise, In180Clockwise, In180Counterclockwise, Out90Clockwise, Out90Counterclockwise, Out180Clockwise, Out180Counterclockwise }
    public enum ListPickerMode { Normal, Expanded, Full }

    public interface ITransition
    {
        ClockState GetCurrentState();
        TimeSpan GetCurrentTime();
        void Begin();
        void Pause();
        void Resume();
        void Seek(TimeSpan offset);
        void SeekAlignedToLastTick(TimeSpan offset);
        void SkipToFill();
        void Stop();
        event EventHandler Completed;
    }

    /// <summary>A transition of an element: a storyboard that ends at once (nothing moves on screen here).</summary>
    public class Transition : ITransition
    {
        readonly Storyboard storyboard = new Storyboard();
        public Transition(UIElement element, Storyboard storyboard) { this.storyboard = storyboard ?? this.storyboard; this.storyboard.Completed += (s, e) => Completed?.Invoke(this, e); }
        public ClockState GetCurrentState() => storyboard.GetCurrentState();
        public TimeSpan GetCurrentTime() => storyboard.GetCurrentTime();
        public void Begin() => storyboard.Begin();
        public void Pause() => storyboard.Pause();
        public void Resume() => storyboard.Resume();
        public void Seek(TimeSpan offset) => storyboard.Seek(offset);
        public void SeekAlignedToLastTick(TimeSpan offset) => storyboard.Seek(offset);
        public void SkipToFill() => storyboard.SkipToFill();
        public void Stop() => storyboard.Stop();
        public event EventHandler Completed;
    }

    public abstract class TransitionElement : DependencyObject
    {
        public abstract ITransition GetTransition(UIElement element);
    }

    public class SlideTransition : TransitionElement
    {
        public SlideTransitionMode Mode { get; set; }
        public override ITransition GetTransition(UIElement element) => new Transition(element, null);
    }

    public class SwivelTransition : TransitionElement
    {
        public SwivelTransitionMode Mode { get; set; }
        public override ITransition GetTransition(UIElement element) => new Transition(element, null);
    }

    public class TurnstileTransition : TransitionElement
    {
        public TurnstileTransitionMode Mode { get; set; }
        public override ITransition GetTransition(UIElement element) => new Transition(element, null);
    }

    public class RotateTransition : TransitionElement
    {
        public RotateTransitionMode Mode { get; set; }
        public override ITransition GetTransition(UIElement element) => new Transition(element, null);
    }

    public class NavigationTransition : DependencyObject
    {
        public TransitionElement Backward { get; set; }
        public TransitionElement Forward { get; set; }
        public event RoutedEventHandler BeginTransition;
        public event RoutedEventHandler EndTransition;
        internal void RaiseBegin(object sender) => BeginTransition?.Invoke(sender, new RoutedEventArgs { OriginalSource = sender });
        internal void RaiseEnd(object sender) => EndTransition?.Invoke(sender, new RoutedEventArgs { OriginalSource = sender });
    }

    public class NavigationInTransition : NavigationTransition { }
    public class NavigationOutTransition : NavigationTransition { }

    public static class TransitionService
    {
        public static readonly DependencyProperty NavigationInTransitionProperty = DependencyProperty.RegisterAttached("NavigationInTransition", typeof(NavigationInTransition), typeof(TransitionService), null);
        public static readonly DependencyProperty NavigationOutTransitionProperty = DependencyProperty.RegisterAttached("NavigationOutTransition", typeof(NavigationOutTransition), typeof(TransitionService), null);
        public static NavigationInTransition GetNavigationInTransition(UIElement element) => (NavigationInTransition)element.GetValue(NavigationInTransitionProperty);
        public static void SetNavigationInTransition(UIElement element, NavigationInTransition value) => element.SetValue(NavigationInTransitionProperty, value);
        public static NavigationOutTransition GetNavigationOutTransition(UIElement element) => (NavigationOutTransition)element.GetValue(NavigationOutTransitionProperty);
        public static void SetNavigationOutTransition(UIElement element, NavigationOutTransition value) => element.SetValue(NavigationOutTransitionProperty, value);
    }

    /// <summary>A frame that plays the pages' navigation transitions: the old page's out transition, then the new page's in transition.</summary>
    public class TransitionFrame : PhoneApplicationFrame
    {
        public TransitionFrame()
        {
            Navigating += (s, e) => Play(Content as UIElement, e.NavigationMode, false);
            Navigated += (s, e) => Dispatcher.BeginInvoke(() => Play(e.Content as UIElement, e.NavigationMode, true));
        }

        static void Play(UIElement page, NavigationMode mode, bool incoming)
        {
            if (page == null) return;
            NavigationTransition nav = incoming ? TransitionService.GetNavigationInTransition(page) : (NavigationTransition)TransitionService.GetNavigationOutTransition(page);
            if (nav == null) return;
            var element = mode == NavigationMode.Back ? nav.Backward : nav.Forward;
            nav.RaiseBegin(page);
            if (element == null) { nav.RaiseEnd(page); return; }
            var t = element.GetTransition(page);
            t.Completed += (s, e) => { t.Stop(); nav.RaiseEnd(page); };
            t.Begin();
        }
    }

    public class ListPickerItem : ContentControl
    {
        public bool IsSelected { get; set; }

        /// <summary>Tapping an item picks it in its picker.</summary>
        protected override void OnTap(System.Windows.Input.GestureEventArgs e) { if (Parent is ListPicker lp) lp.SelectedItem = lp.ItemFromContainer(this); }
    }

    /// <summary>A picker of one item from a list (in place or full screen); a tap on an item picks it.</summary>
    public class ListPicker : Selector
    {
        public static readonly DependencyProperty ItemCountThresholdProperty = DependencyProperty.Register("ItemCountThreshold", typeof(int), typeof(ListPicker), new PropertyMetadata(5));
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(ListPicker), null);
        public int ItemCountThreshold { get => (int)GetValue(ItemCountThresholdProperty); set => SetValue(ItemCountThresholdProperty, value); }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public DataTemplate HeaderTemplate { get; set; }
        public ListPickerMode ListPickerMode { get; private set; }
        public bool Open() { ListPickerMode = Items.Count > ItemCountThreshold ? ListPickerMode.Full : ListPickerMode.Expanded; return true; }
        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (SelectedIndex < 0 && Items.Count > 0) SelectedIndex = 0;
        }
        protected override bool IsItemItsOwnContainerOverride(object item) => item is ListPickerItem;
        protected override DependencyObject GetContainerForItemOverride() => new ListPickerItem();
    }
}

namespace Microsoft.Phone.Controls.Primitives
{
    public interface ILoopingSelectorDataSource
    {
        object GetNext(object relativeTo);
        object GetPrevious(object relativeTo);
        object SelectedItem { get; set; }
        event EventHandler<SelectionChangedEventArgs> SelectionChanged;
    }
}

// Stand-in for the phone platform: Microsoft.Phone.Shell (PhoneApplicationService lifecycle, ApplicationBar, SystemTray).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode { Enabled, Disabled }
    public enum StartupMode { Launch, Activate }
    public enum ApplicationBarMode { Default, Minimized }

    public class LaunchingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs
    {
        public ActivatedEventArgs(bool isApplicationInstancePreserved) { IsApplicationInstancePreserved = isApplicationInstancePreserved; }
        public bool IsApplicationInstancePreserved { get; }
    }
    public class DeactivatedEventArgs : EventArgs { public DeactivationReason Reason { get; set; } }
    public enum DeactivationReason { ApplicationAction, PowerSaverModeChange, ResourcesUnavailable }
    public class ClosingEventArgs : EventArgs { }
    public class RunningInBackgroundEventArgs : EventArgs { }

    /// <summary>The program's lifecycle: the host raises Launching/Activated/Deactivated/Closing through PhoneHost.</summary>
    public class PhoneApplicationService : IApplicationService
    {
        public PhoneApplicationService() { Current = this; }
        public static PhoneApplicationService Current { get; private set; }

        public IDictionary<string, object> State { get; } = new Dictionary<string, object>();
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public StartupMode StartupMode { get; internal set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;
        public event EventHandler<RunningInBackgroundEventArgs> RunningInBackground;

        public void StartService(ApplicationServiceContext context) { }
        public void StopService() { }

        internal void RaiseLaunching() { StartupMode = StartupMode.Launch; Launching?.Invoke(this, new LaunchingEventArgs()); }
        internal void RaiseActivated(bool preserved) { StartupMode = StartupMode.Activate; Activated?.Invoke(this, new ActivatedEventArgs(preserved)); }
        internal void RaiseDeactivated() => Deactivated?.Invoke(this, new DeactivatedEventArgs());
        internal void RaiseClosing() => Closing?.Invoke(this, new ClosingEventArgs());
        internal void RaiseRunningInBackground() => RunningInBackground?.Invoke(this, new RunningInBackgroundEventArgs());
    }

    public interface IApplicationBarMenuItem
    {
        bool IsEnabled { get; set; }
        string Text { get; set; }
        event EventHandler Click;
    }

    public interface IApplicationBarIconButton : IApplicationBarMenuItem
    {
        Uri IconUri { get; set; }
    }

    public class ApplicationBarStateChangedEventArgs : EventArgs
    {
        public ApplicationBarStateChangedEventArgs(bool isMenuVisible) { IsMenuVisible = isMenuVisible; }
        public bool IsMenuVisible { get; }
    }

    public interface IApplicationBar
    {
        bool IsVisible { get; set; }
        bool IsMenuEnabled { get; set; }
        double Opacity { get; set; }
        Color BackgroundColor { get; set; }
        Color ForegroundColor { get; set; }
        ApplicationBarMode Mode { get; set; }
        double DefaultSize { get; }
        double MiniSize { get; }
        IList Buttons { get; }
        IList MenuItems { get; }
        event EventHandler<ApplicationBarStateChangedEventArgs> StateChanged;
    }

    [System.Windows.Markup.ContentProperty("Buttons")]
    public class ApplicationBar : IApplicationBar
    {
        public bool IsVisible { get; set; } = true;
        public bool IsMenuEnabled { get; set; } = true;
        public double Opacity { get; set; } = 1;
        public Color BackgroundColor { get; set; }
        public Color ForegroundColor { get; set; }
        public ApplicationBarMode Mode { get; set; }
        public double DefaultSize => 72;
        public double MiniSize => 30;
        public IList Buttons { get; } = new List<object>();
        public IList MenuItems { get; } = new List<object>();
        public event EventHandler<ApplicationBarStateChangedEventArgs> StateChanged;
    }

    public class ApplicationBarMenuItem : IApplicationBarMenuItem
    {
        public ApplicationBarMenuItem() { }
        public ApplicationBarMenuItem(string text) { Text = text; }
        public bool IsEnabled { get; set; } = true;
        public string Text { get; set; }
        public event EventHandler Click;
        /// <summary>What a tap on the item does (the host taps it).</summary>
        internal void PerformClick() { if (IsEnabled) Click?.Invoke(this, EventArgs.Empty); }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem, IApplicationBarIconButton
    {
        public ApplicationBarIconButton() { }
        public ApplicationBarIconButton(Uri iconUri) { IconUri = iconUri; }
        public Uri IconUri { get; set; }
    }

    public class ProgressIndicator : DependencyObject
    {
        public bool IsVisible { get; set; }
        public bool IsIndeterminate { get; set; }
        public string Text { get; set; }
        public double Value { get; set; }
    }

    public static class SystemTray
    {
        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.RegisterAttached("IsVisible", typeof(bool), typeof(SystemTray), new PropertyMetadata(true));
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.RegisterAttached("Opacity", typeof(double), typeof(SystemTray), new PropertyMetadata(1.0));
        public static readonly DependencyProperty BackgroundColorProperty = DependencyProperty.RegisterAttached("BackgroundColor", typeof(Color), typeof(SystemTray), null);
        public static readonly DependencyProperty ForegroundColorProperty = DependencyProperty.RegisterAttached("ForegroundColor", typeof(Color), typeof(SystemTray), null);
        public static readonly DependencyProperty ProgressIndicatorProperty = DependencyProperty.RegisterAttached("ProgressIndicator", typeof(ProgressIndicator), typeof(SystemTray), null);

        static DependencyObject Page() => (Application.Current?.RootVisual as System.Windows.Controls.ContentControl)?.Content as DependencyObject;
        public static bool IsVisible { get => Page() is DependencyObject p ? GetIsVisible(p) : true; set { if (Page() is DependencyObject p) SetIsVisible(p, value); } }
        public static double Opacity { get => Page() is DependencyObject p ? GetOpacity(p) : 1; set { if (Page() is DependencyObject p) SetOpacity(p, value); } }
        public static Color BackgroundColor { get => Page() is DependencyObject p ? GetBackgroundColor(p) : default; set { if (Page() is DependencyObject p) SetBackgroundColor(p, value); } }
        public static Color ForegroundColor { get => Page() is DependencyObject p ? GetForegroundColor(p) : default; set { if (Page() is DependencyObject p) SetForegroundColor(p, value); } }
        public static ProgressIndicator ProgressIndicator { get => Page() is DependencyObject p ? GetProgressIndicator(p) : null; set { if (Page() is DependencyObject p) SetProgressIndicator(p, value); } }

        public static bool GetIsVisible(DependencyObject element) => (bool)element.GetValue(IsVisibleProperty);
        public static void SetIsVisible(DependencyObject element, bool value) => element.SetValue(IsVisibleProperty, value);
        public static double GetOpacity(DependencyObject element) => (double)element.GetValue(OpacityProperty);
        public static void SetOpacity(DependencyObject element, double value) => element.SetValue(OpacityProperty, value);
        public static Color GetBackgroundColor(DependencyObject element) => (Color)element.GetValue(BackgroundColorProperty);
        public static void SetBackgroundColor(DependencyObject element, Color value) => element.SetValue(BackgroundColorProperty, value);
        public static Color GetForegroundColor(DependencyObject element) => (Color)element.GetValue(ForegroundColorProperty);
        public static void SetForegroundColor(DependencyObject element, Color value) => element.SetValue(ForegroundColorProperty, value);
        public static ProgressIndicator GetProgressIndicator(DependencyObject element) => (ProgressIndicator)element.GetValue(ProgressIndicatorProperty);
        public static void SetProgressIndicator(DependencyObject element, ProgressIndicator value) => element.SetValue(ProgressIndicatorProperty, value);
    }
}

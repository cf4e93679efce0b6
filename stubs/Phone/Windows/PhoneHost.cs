// Stand-in for the phone platform: what the phone itself does to a program (touch, typing, back key, lifecycle), for the host and tests.
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace System.Windows
{
    /// <summary>The phone's side: call these on the UI thread (UiThread.Default.Invoke).</summary>
    public static class PhoneHost
    {
        /// <summary>A tap on the element: pressed and released (a button clicks), then the Tap gesture bubbles up.</summary>
        public static void Tap(UIElement element)
        {
            element.RaiseMouseLeftButtonDown(new MouseButtonEventArgs { OriginalSource = element });
            element.RaiseMouseLeftButtonUp(new MouseButtonEventArgs { OriginalSource = element });
            foreach (var u in element.AncestorsAndSelf())
                if (u is ButtonBase b) { b.PerformClick(); break; }
            element.RaiseTap(new GestureEventArgs { OriginalSource = element });
        }

        /// <summary>A long press on the element, in three steps with time between: Press, Hold (a second later), Release (no tap follows).</summary>
        public static void Press(UIElement element)
        {
            element.RaiseMouseLeftButtonDown(new MouseButtonEventArgs { OriginalSource = element });
            element.RaiseManipulationStarted(new ManipulationStartedEventArgs { OriginalSource = element, ManipulationContainer = element });
        }
        /// <summary>The Hold gesture bubbles up from the pressed element.</summary>
        public static void Hold(UIElement element) => element.RaiseHold(new GestureEventArgs { OriginalSource = element });
        public static void Release(UIElement element)
        {
            element.RaiseMouseLeftButtonUp(new MouseButtonEventArgs { OriginalSource = element });
            element.RaiseManipulationCompleted(new ManipulationCompletedEventArgs { OriginalSource = element, ManipulationContainer = element });
        }

        /// <summary>Taps an application bar button or menu item.</summary>
        public static void Tap(ApplicationBarMenuItem item) => item.PerformClick();

        /// <summary>Focuses the text box and types the text into it (replacing what it held).</summary>
        public static void Type(Control box, string text)
        {
            box.Focus();
            if (box is TextBox t) t.Text = text;
            else if (box is PasswordBox p) p.Password = text;
        }

        /// <summary>Presses a key on the focused element (e.g. Enter).</summary>
        public static void Key(UIElement element, Key key)
        {
            element.RaiseKeyDown(new KeyEventArgs(key) { OriginalSource = element });
            element.RaiseKeyUp(new KeyEventArgs(key) { OriginalSource = element });
        }

        /// <summary>The hardware back key; false when nothing handled it (the program would close).</summary>
        public static bool PressBack() => (Application.Current?.RootVisual as PhoneApplicationFrame)?.PressBack() ?? false;

        /// <summary>A fresh start: the application's services start, then Launching.</summary>
        public static void Launch() { StartServices(); PhoneApplicationService.Current?.RaiseLaunching(); }
        /// <summary>Back from the background (instance kept) or from tombstoning (a new instance): services start when new, then Activated, then (back from a chooser) its Completed, then the page is returned to.</summary>
        public static void Activate(bool instancePreserved, Action completed = null)
        {
            if (!instancePreserved) StartServices();
            PhoneApplicationService.Current?.RaiseActivated(instancePreserved);
            completed?.Invoke();
            (Application.Current?.RootVisual as Frame)?.ReturnFromExternal();
        }
        /// <summary>To the background: the page is navigated from (to app://external/), then Deactivated.</summary>
        public static void Deactivate()
        {
            (Application.Current?.RootVisual as Frame)?.LeaveForExternal();
            PhoneApplicationService.Current?.RaiseDeactivated();
        }
        /// <summary>To the background while it keeps running (a location program): the page is navigated from, then RunningInBackground instead of Deactivated.</summary>
        public static void RunInBackground()
        {
            (Application.Current?.RootVisual as Frame)?.LeaveForExternal();
            PhoneApplicationService.Current?.RaiseRunningInBackground();
        }
        /// <summary>The program closes: Closing, then the services stop and its process ends (its timers stop).</summary>
        public static void Close()
        {
            PhoneApplicationService.Current?.RaiseClosing();
            foreach (var s in Services()) s.StopService();
            UiThread.Default.StopTimers();
        }

        static IApplicationService[] Services() => Application.Current?.ApplicationLifetimeObjects.OfType<IApplicationService>().ToArray() ?? new IApplicationService[0];
        static void StartServices() { foreach (var s in Services()) s.StartService(new ApplicationServiceContext()); }
    }
}

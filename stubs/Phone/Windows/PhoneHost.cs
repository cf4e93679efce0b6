// Stand-in for the phone platform: what the phone itself does to a program (touch, typing, back key, lifecycle), for the host and tests.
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

        public static void Launch() => PhoneApplicationService.Current?.RaiseLaunching();
        public static void Activate(bool instancePreserved) => PhoneApplicationService.Current?.RaiseActivated(instancePreserved);
        public static void Deactivate() => PhoneApplicationService.Current?.RaiseDeactivated();
        public static void Close() => PhoneApplicationService.Current?.RaiseClosing();
        public static void RotateTo(PageOrientation orientation) => (Application.Current?.RootVisual as PhoneApplicationFrame)?.ChangeOrientation(orientation);
    }
}

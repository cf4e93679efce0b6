// Stand-in for the phone platform: Microsoft.Phone.Controls (PhoneApplicationFrame, PhoneApplicationPage, orientation).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    [Flags]
    public enum PageOrientation { None = 0, Portrait = 1, Landscape = 2, PortraitUp = 5, PortraitDown = 9, LandscapeLeft = 18, LandscapeRight = 34 }
    public enum SupportedPageOrientation { Portrait = 1, Landscape = 2, PortraitOrLandscape = 3 }

    public class OrientationChangedEventArgs : EventArgs
    {
        public OrientationChangedEventArgs(PageOrientation orientation) { Orientation = orientation; }
        public PageOrientation Orientation { get; }
    }

    /// <summary>The phone's frame: navigation plus the back key and orientation.</summary>
    public class PhoneApplicationFrame : Frame
    {
        public PageOrientation Orientation { get; internal set; } = PageOrientation.PortraitUp;
        public event EventHandler<CancelEventArgs> BackKeyPress;
        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        /// <summary>The back key: the frame, then (unless it cancelled) the page may cancel it; else back, or false when there is nothing to go back to.</summary>
        internal bool PressBack()
        {
            var e = new CancelEventArgs();
            BackKeyPress?.Invoke(this, e);
            if (!e.Cancel && Content is PhoneApplicationPage page) page.BackKeyPressCore(e);
            if (e.Cancel) return true;
            if (!CanGoBack) return false;
            GoBack();
            return true;
        }

        /// <summary>A page shown for the first time takes the frame's orientation: OrientationChanged, as when it is turned.</summary>
        internal override void Shown(Page page)
        {
            if (page is PhoneApplicationPage p && !p.OrientationApplied)
            {
                p.OrientationApplied = true;
                p.OrientationChangedCore(new OrientationChangedEventArgs(Orientation));
            }
        }
    }

    public class PhoneApplicationPage : Page
    {
        public static readonly DependencyProperty ApplicationBarProperty = DependencyProperty.Register("ApplicationBar", typeof(IApplicationBar), typeof(PhoneApplicationPage), null);
        public static readonly DependencyProperty SupportedOrientationsProperty = DependencyProperty.Register("SupportedOrientations", typeof(SupportedPageOrientation), typeof(PhoneApplicationPage), new PropertyMetadata(SupportedPageOrientation.Portrait));
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(PageOrientation), typeof(PhoneApplicationPage), new PropertyMetadata(PageOrientation.PortraitUp));

        public IApplicationBar ApplicationBar { get => (IApplicationBar)GetValue(ApplicationBarProperty); set => SetValue(ApplicationBarProperty, value); }
        public SupportedPageOrientation SupportedOrientations { get => (SupportedPageOrientation)GetValue(SupportedOrientationsProperty); set => SetValue(SupportedOrientationsProperty, value); }
        public PageOrientation Orientation { get => (PageOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        /// <summary>The page's state kept while the program is deactivated.</summary>
        public IDictionary<string, object> State { get; } = new Dictionary<string, object>();
        public event EventHandler<CancelEventArgs> BackKeyPress;
        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        protected virtual void OnBackKeyPress(CancelEventArgs e) { }
        protected virtual void OnOrientationChanged(OrientationChangedEventArgs e) { }
        protected virtual void OnRemovedFromJournal(JournalEntryRemovedEventArgs e) { }

        internal void BackKeyPressCore(CancelEventArgs e) { OnBackKeyPress(e); BackKeyPress?.Invoke(this, e); }
        internal bool OrientationApplied;
        internal void OrientationChangedCore(OrientationChangedEventArgs e) { Orientation = e.Orientation; OnOrientationChanged(e); OrientationChanged?.Invoke(this, e); }
        internal override void RemovedFromJournal(JournalEntryRemovedEventArgs e) => OnRemovedFromJournal(e);
    }
}

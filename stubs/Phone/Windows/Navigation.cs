// Stand-in for the phone platform: System.Windows.Navigation and the frame/page pair of System.Windows.Controls.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Navigation;
using System.Xml.Linq;

namespace System.Windows.Navigation
{
    public enum NavigationMode { New, Back, Forward, Refresh, Reset }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public delegate void NavigatingCancelEventHandler(object sender, NavigatingCancelEventArgs e);
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);
    public delegate void NavigationStoppedEventHandler(object sender, NavigationEventArgs e);

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri, NavigationMode mode = NavigationMode.New, bool isNavigationInitiator = true)
        { Content = content; Uri = uri; NavigationMode = mode; IsNavigationInitiator = isNavigationInitiator; }
        public object Content { get; }
        public Uri Uri { get; }
        public NavigationMode NavigationMode { get; }
        public bool IsNavigationInitiator { get; }
    }

    public class NavigatingCancelEventArgs : CancelEventArgs
    {
        public NavigatingCancelEventArgs(Uri uri, NavigationMode mode) : this(uri, mode, true, true) { }
        public NavigatingCancelEventArgs(Uri uri, NavigationMode mode, bool isCancelable, bool isNavigationInitiator)
        { Uri = uri; NavigationMode = mode; IsCancelable = isCancelable; IsNavigationInitiator = isNavigationInitiator; }
        public Uri Uri { get; }
        public NavigationMode NavigationMode { get; }
        public bool IsCancelable { get; }
        public bool IsNavigationInitiator { get; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Uri uri, Exception exception) { Uri = uri; Exception = exception; }
        public Uri Uri { get; }
        public Exception Exception { get; }
        public bool Handled { get; set; }
    }

    public sealed class JournalEntry : DependencyObject
    {
        internal JournalEntry(Uri source, Controls.Page page) { Source = source; Page = page; }
        public Uri Source { get; set; }
        internal Controls.Page Page;
    }

    public sealed class JournalEntryRemovedEventArgs : EventArgs
    {
        public JournalEntryRemovedEventArgs(JournalEntry entry) { Entry = entry; }
        public JournalEntry Entry { get; }
    }

    public abstract class UriMapperBase
    {
        public abstract Uri MapUri(Uri uri);
    }

    public sealed class UriMapping
    {
        public Uri Uri { get; set; }
        public Uri MappedUri { get; set; }
    }

    /// <summary>Maps URIs by exact match of its mappings' Uri (no templates).</summary>
    public sealed class UriMapper : UriMapperBase
    {
        public List<UriMapping> UriMappings { get; } = new List<UriMapping>();
        public override Uri MapUri(Uri uri) => UriMappings.FirstOrDefault(m => m.Uri?.OriginalString == uri.OriginalString)?.MappedUri ?? uri;
    }

    public sealed class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> query) { QueryString = query; }
        public IDictionary<string, string> QueryString { get; }
    }

    /// <summary>The frame's navigation, as pages see it.</summary>
    public sealed class NavigationService
    {
        readonly Controls.Frame frame;
        internal NavigationService(Controls.Frame frame) { this.frame = frame; }
        public bool Navigate(Uri source) => frame.Navigate(source);
        public void GoBack() => frame.GoBack();
        public void GoForward() => frame.GoForward();
        public bool CanGoBack => frame.CanGoBack;
        public bool CanGoForward => frame.CanGoForward;
        public IEnumerable<JournalEntry> BackStack => frame.BackStack;
        public JournalEntry RemoveBackEntry() => frame.RemoveBackEntry();
        public Uri CurrentSource => frame.CurrentSource;
        public Uri Source { get => frame.Source; set => frame.Navigate(value); }
        public void StopLoading() => frame.StopLoading();
        public event NavigatedEventHandler Navigated { add => frame.Navigated += value; remove => frame.Navigated -= value; }
        public event NavigatingCancelEventHandler Navigating { add => frame.Navigating += value; remove => frame.Navigating -= value; }
        public event NavigationFailedEventHandler NavigationFailed { add => frame.NavigationFailed += value; remove => frame.NavigationFailed -= value; }
        public event EventHandler<JournalEntryRemovedEventArgs> JournalEntryRemoved { add => frame.JournalEntryRemoved += value; remove => frame.JournalEntryRemoved -= value; }
    }
}

namespace System.Windows.Controls
{
    public enum NavigationCacheMode { Disabled, Required, Enabled }

    public class Page : UserControl
    {
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; } = new NavigationContext(new Dictionary<string, string>());
        public NavigationCacheMode NavigationCacheMode { get; set; }
        public string Title { get; set; }
        protected internal virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected internal virtual void OnNavigatedFrom(NavigationEventArgs e) { }
        protected internal virtual void OnNavigatingFrom(NavigatingCancelEventArgs e) { }
        internal virtual void RemovedFromJournal(JournalEntryRemovedEventArgs e) { }
    }

    /// <summary>
    /// Shows one page at a time. Navigate maps the URI (UriMapper), creates the page class whose XAML sits at that
    /// path and raises, on the UI thread after the call: the old page's OnNavigatingFrom, Navigating, the old
    /// page's OnNavigatedFrom, Navigated, the new page's OnNavigatedTo, then its Loaded. Back returns to the kept page.
    /// </summary>
    /// <summary>What can be navigated to a URI.</summary>
    public interface INavigate
    {
        bool Navigate(Uri source);
    }

    public class Frame : ContentControl, INavigate
    {
        readonly List<JournalEntry> backStack = new List<JournalEntry>();
        public Frame() { Service = new NavigationService(this); }
        internal NavigationService Service;

        public UriMapperBase UriMapper { get; set; }
        public Uri CurrentSource { get; private set; }
        public Uri Source { get => CurrentSource; set => Navigate(value); }
        public bool CanGoBack => backStack.Count > 0;
        public bool CanGoForward => false;
        public IEnumerable<JournalEntry> BackStack => backStack.AsEnumerable().Reverse().ToList();
        public event NavigatedEventHandler Navigated;
        public event NavigatingCancelEventHandler Navigating;
        public event NavigationFailedEventHandler NavigationFailed;
        public event NavigationStoppedEventHandler NavigationStopped;
        public event EventHandler<JournalEntryRemovedEventArgs> JournalEntryRemoved;

        public bool Navigate(Uri source)
        {
            Dispatcher.BeginInvoke(() => NavigateCore(source, NavigationMode.New));
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack) throw new InvalidOperationException("No entries in the back stack.");
            // The entry gone back to leaves the back stack when GoBack is called; back stack changes made before the
            // navigation runs (e.g. clearing it) don't undo the going back. A cancelled navigation puts it back.
            var entry = backStack[backStack.Count - 1];
            backStack.RemoveAt(backStack.Count - 1);
            Dispatcher.BeginInvoke(() => NavigateCore(entry.Source, NavigationMode.Back, entry));
        }

        public void GoForward() => throw new InvalidOperationException("No entries in the forward stack.");
        public void StopLoading() { }

        public JournalEntry RemoveBackEntry()
        {
            if (!CanGoBack) return null;
            var entry = backStack[backStack.Count - 1];
            backStack.RemoveAt(backStack.Count - 1);
            var e = new JournalEntryRemovedEventArgs(entry);
            entry.Page?.RemovedFromJournal(e);
            JournalEntryRemoved?.Invoke(this, e);
            return entry;
        }

        static readonly Uri External = new Uri("app://external/");

        /// <summary>The program goes to the background: the page is left for the outside (app://external/), which can't be cancelled.</summary>
        internal void LeaveForExternal()
        {
            if (!(Content is Page page)) return;
            var navigating = new NavigatingCancelEventArgs(External, NavigationMode.New, false, false);
            page.OnNavigatingFrom(navigating);
            Navigating?.Invoke(this, navigating);
            var e = new NavigationEventArgs(null, External, NavigationMode.New, false);
            page.OnNavigatedFrom(e);
            Navigated?.Invoke(this, e);
        }

        /// <summary>The program is back (its instance kept): the page is returned to.</summary>
        internal void ReturnFromExternal()
        {
            if (!(Content is Page page)) return;
            var e = new NavigationEventArgs(page, CurrentSource, NavigationMode.Back, false);
            Navigated?.Invoke(this, e);
            page.OnNavigatedTo(e);
        }

        /// <summary>After a page is navigated to (the phone frame gives a new page its orientation).</summary>
        internal virtual void Shown(Page page) { }

        void NavigateCore(Uri uri, NavigationMode mode, JournalEntry back = null)
        {
            var old = Content as Page;
            var navigating = new NavigatingCancelEventArgs(uri, mode);
            old?.OnNavigatingFrom(navigating);
            if (!navigating.Cancel) Navigating?.Invoke(this, navigating);
            if (navigating.Cancel) { if (back != null) backStack.Add(back); NavigationStopped?.Invoke(this, new NavigationEventArgs(old, uri, mode)); return; }

            var mapped = UriMapper?.MapUri(uri) ?? uri;
            Page page;
            if (mode == NavigationMode.Back)
                page = back.Page;
            else
            {
                try { page = CreatePage(mapped); }
                catch (Exception ex)
                {
                    var failed = new NavigationFailedEventArgs(uri, ex is TargetInvocationException t ? t.InnerException : ex);
                    NavigationFailed?.Invoke(this, failed);
                    if (!failed.Handled) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failed.Exception).Throw();
                    return;
                }
                if (old != null) backStack.Add(new JournalEntry(CurrentSource, old));
            }
            page.NavigationService = Service;
            page.NavigationContext = new NavigationContext(ParseQuery(mapped.OriginalString));
            var e = new NavigationEventArgs(page, uri, mode);
            old?.OnNavigatedFrom(e);
            var left = mode == NavigationMode.Back && old != null ? new JournalEntryRemovedEventArgs(new JournalEntry(CurrentSource, old)) : null;
            // The frame keeps the page's mapped URI (its back entry's Source); the event carries the URI as asked.
            CurrentSource = mapped;
            Content = page;
            Navigated?.Invoke(this, e);
            page.OnNavigatedTo(e);
            // The page left with Back leaves the journal, as after RemoveBackEntry.
            if (left != null) { old.RemovedFromJournal(left); JournalEntryRemoved?.Invoke(this, left); }
            Shown(page);
        }

        Page CreatePage(Uri mapped)
        {
            var type = PageType(mapped) ?? throw new InvalidOperationException("No page at " + mapped);
            return (Page)Activator.CreateInstance(type);
        }

        /// <summary>The class named by x:Class in the XAML stored at the URI's path.</summary>
        static Type PageType(Uri uri)
        {
            using (var s = Xaml.XamlLoader.OpenResource(uri))
            {
                if (s == null) return null;
                var cls = XDocument.Load(s).Root.Attribute(XName.Get("Class", "http://schemas.microsoft.com/winfx/2006/xaml"))?.Value;
                return cls == null ? null : AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(cls, false)).FirstOrDefault(t => t != null);
            }
        }

        static Dictionary<string, string> ParseQuery(string uri)
        {
            var q = new Dictionary<string, string>();
            int i = uri.IndexOf('?');
            if (i < 0) return q;
            foreach (var pair in uri.Substring(i + 1).Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string k = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq)), v = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
                q[k] = v;
            }
            return q;
        }
    }
}

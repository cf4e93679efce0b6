namespace Drive.FrameworkExtensions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;
    using Drive.Presenters.Pages;
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Shell;

    /// <summary>
    /// The base of every page: passes the page's navigation events on to its presenter. The presenter is
    /// named by Presenter; when the XAML does not set it, the page XPage is paired with the page presenter
    /// XPagePresenter of the presenters' namespace.
    /// </summary>
    public class ApplicationPage : PhoneApplicationPage, IPage, IDialogPage
    {
        public static readonly DependencyProperty PresenterProperty =
            DependencyProperty.Register("Presenter", typeof(string), typeof(ApplicationPage), null);

        private bool isNewPageInstance = true;
        private NavigationMode navigationMode;

        /// <summary>
        /// Assembly-qualified type name of the page's presenter; null when the page has none.
        /// </summary>
        public string Presenter
        {
            get { return (string)GetValue(PresenterProperty) ?? PresenterByName(); }
            set { SetValue(PresenterProperty, value); }
        }

        /// <summary>
        /// Set by the application once the presenter is created, so it is created only once.
        /// </summary>
        public bool PresenterLoaded { get; set; }

        public event EventHandler<NavigationEventArgs> NavigatedTo;
        public event EventHandler<NavigationEventArgs> NavigatedFrom;
        public event EventHandler<NavigatingCancelEventArgs> NavigatingFrom;
        public event EventHandler ResumingFromBackground;
        public event EventHandler<JournalEntryRemovedEventArgs> RemovedFromJournal;

        public bool IsNewPageInstance
        {
            get { return isNewPageInstance; }
        }

        /// <summary>
        /// A new instance of the page returned to while the application is activated again (its process was
        /// tombstoned); a page navigated to anew after a resume is not one.
        /// </summary>
        public bool ComingBackFromTombstoning
        {
            get { return isNewPageInstance && navigationMode == NavigationMode.Back && PhoneApplicationService.Current != null && PhoneApplicationService.Current.StartupMode == StartupMode.Activate; }
        }

        public IDictionary<string, object> PageState
        {
            get { return State; }
        }

        public Uri Uri { get; private set; }

        /// <summary>
        /// The grid the page's dialogs are shown in: the page's root grid, or one put around the page's content.
        /// </summary>
        public Grid DialogContainer
        {
            get
            {
                var grid = Content as Grid;
                if (grid == null)
                {
                    var content = Content;
                    Content = null;
                    grid = new Grid();
                    if (content != null) grid.Children.Add(content);
                    Content = grid;
                }
                return grid;
            }
        }

        public void FireResumingFromBackgroundEvent()
        {
            var handler = ResumingFromBackground;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            Uri = e.Uri;
            navigationMode = e.NavigationMode;
            var handler = NavigatedTo;
            if (handler != null) handler(this, e);
            isNewPageInstance = false;
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            var handler = NavigatedFrom;
            if (handler != null) handler(this, e);
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);
            var handler = NavigatingFrom;
            if (handler != null) handler(this, e);
        }

        protected override void OnRemovedFromJournal(JournalEntryRemovedEventArgs e)
        {
            base.OnRemovedFromJournal(e);
            var handler = RemovedFromJournal;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Drive.Pages[.Sub].XPage pairs with Drive.Presenters.Pages[.Sub].XPagePresenter, or else with
        /// Drive.Presenters.Pages.XPagePresenter, when that is a page presenter the application can create.
        /// </summary>
        private string PresenterByName()
        {
            var type = GetType();
            var names = new[]
            {
                "Drive.Presenters." + type.Namespace.Substring("Drive.".Length) + "." + type.Name + "Presenter",
                "Drive.Presenters.Pages." + type.Name + "Presenter"
            };
            var presenter = names.Select(n => type.Assembly.GetType(n, false))
                .FirstOrDefault(t => t != null && typeof(ApplicationPagePresenter).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null);
            return presenter == null ? null : presenter.AssemblyQualifiedName;
        }
    }
}

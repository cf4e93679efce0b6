namespace Drive.Pages
{
    using System;
    using System.Windows;
    using System.Windows.Media.Animation;
    using Drive.Controls.Interfaces;
    using Drive.FrameworkExtensions;
    using Drive.Pages.Interfaces;

    /// <summary>
    /// CommuteOverviewPage
    /// </summary>
    public partial class CommuteOverviewPage : ApplicationPage, ICommuteOverviewPage
    {
        /// <summary>
        /// Gets the map.
        /// </summary>
        /// <value>
        /// The map.
        /// </value>
        public Controls.Interfaces.IRichMap MapControl
        {
            get { return Map; }
        }

        /// <summary>
        /// Gets the track browser.
        /// </summary>
        /// <value>
        /// The track browser.
        /// </value>
        public Controls.TrackBrowser TrackBrowserControl
        {
            get { return MyRouteTrackBrowserControl; }
        }

        public string TrafficUpdateInfo
        {
            set { TimestampTextBlock.Text = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommuteOverviewPage"/> class.
        /// </summary>
        public CommuteOverviewPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Slides in track browser.
        /// </summary>
        public void SlideInTrackBrowser()
        {
            ExecuteSlideAnimation(false);
        }

        /// <summary>
        /// Slides out track browser.
        /// </summary>
        public void SlideOutTrackBrowser()
        {
            ExecuteSlideAnimation(true);
        }

        /// <summary>
        /// Executes the slide animation.
        /// </summary>
        /// <param name="hide">if set to <c>true</c> [hide].</param>
        private void ExecuteSlideAnimation(bool hide)
        {
            double
                from,
                to;

            // The panel is bottom-aligned, so moving it down by its own height puts it just below
            // the page. With a 300 px panel, hiding animates Y from 0 to 300. Before layout,
            // ActualHeight is 0 and the panel does not move.
            if (hide)
            {
                from = 0;
                to = BottomPanel.ActualHeight;
            }
            else
            {
                from = BottomPanel.ActualHeight;
                to = 0;
            }

            // Stop first so a slide still running is cut off and the new From and To start from a
            // fresh run.
            SlideStoryboard.Stop();

            // The resource value is read as milliseconds.
            SlideYAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(AppResources.Get<double>("UI_Animation_Duration")));
            SlideYAnimation.From = from;
            SlideYAnimation.To = to;

            SlideStoryboard.Begin();
        }
    }
}

namespace Drive.Pages.Interfaces
{
    using System.Windows;
    using Drive.Controls;
    using Drive.Controls.Interfaces;
    using Drive.FrameworkExtensions;

    /// <summary>
    /// Interface for the commute overview page.
    /// </summary>
    public interface ICommuteOverviewPage : IPage
    {
        /// <summary>
        /// Occurs when the size of page is changed.
        /// </summary>
        event SizeChangedEventHandler SizeChanged;

        /// <summary>
        /// Gets the track browser control.
        /// </summary>
        TrackBrowser TrackBrowserControl { get; }

        /// <summary>
        /// Gets the rich map control.
        /// </summary>
        IRichMap MapControl { get; }

        /// <summary>
        /// Sets and animates the traffic update info.
        /// </summary>
        string TrafficUpdateInfo { set; }

        /// <summary>
        /// Slides in the track browser.
        /// </summary>
        void SlideInTrackBrowser();

        /// <summary>
        /// Slides out the track browser.
        /// </summary>
        void SlideOutTrackBrowser();
    }
}

namespace Drive.Pages.Debug.Interfaces
{
    using Drive.Controls;
    using Drive.FrameworkExtensions;

    /// <summary>
    /// DebugMenu page interface
    /// </summary>
    public interface IDebugMenuPage : IPage
    {
        /// <summary>
        /// Gets the scrollable container
        /// </summary>
        ScrollableContainer PageScrollableContainer { get; }

        /// <summary>
        /// Set a bool indicaitng whether or not another user is signed in
        /// </summary>
        bool IsSignedIn { set; }

        /// <summary>
        /// Saved MCC setter. It is overloading with the value set.
        /// </summary>
        int? SavedMcc { set; }
    }
}

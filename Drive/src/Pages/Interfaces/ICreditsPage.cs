namespace Drive.Pages.Interfaces
{
    using Drive.Controls;
    using Drive.FrameworkExtensions;

    /// <summary>
    /// Credits page interface
    /// </summary>
    public interface ICreditsPage : IPage
    {
        /// <summary>
        /// Gets the scrollable container
        /// </summary>
        ScrollableContainer PageScrollableContainer { get; }
    }
}

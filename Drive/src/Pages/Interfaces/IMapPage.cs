namespace Drive.Pages.Interfaces
{
    using Drive.Controls;
    using Drive.Controls.Interfaces;
    using Drive.FrameworkExtensions;

    /// <summary>
    /// Map page interface
    /// </summary>
    public interface IMapPage : IPage, IDialogPage
    {
        /// <summary>
        /// Gets the route planner panel.
        /// </summary>
        RoutePlannerPanel RoutePlanner { get; }

        /// <summary>
        /// Gets the rich map control.
        /// </summary>
        IRichMap MapControl { get; }
    }
}

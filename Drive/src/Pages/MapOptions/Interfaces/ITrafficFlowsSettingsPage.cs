using Drive.FrameworkExtensions;

namespace Drive.Pages.MapOptions.Interfaces
{
    /// <summary>
    /// The traffic settings page: traffic on the map and how often it is updated.
    /// </summary>
    public interface ITrafficFlowsSettingsPage : IPage
    {
    }
}

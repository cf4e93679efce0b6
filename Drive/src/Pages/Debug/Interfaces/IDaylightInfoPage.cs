namespace Drive.Pages.Debug.Interfaces
{
    using Drive.FrameworkExtensions;

    /// <summary>
    /// DaylightInfo page interface
    /// </summary>
    public interface IDaylightInfoPage : IPage
    {
    }
}

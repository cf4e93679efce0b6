namespace Drive.Pages.Interfaces
{
    using Drive.FrameworkExtensions;

    /// <summary>
    /// DiskFullError page interface
    /// </summary>
    public interface IDiskFullErrorPage : IPage
    {
    }
}

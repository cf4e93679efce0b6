namespace Drive.Pages.Debug.Interfaces
{
    using Drive.FrameworkExtensions;

    /// <summary>
    /// AssemblyInfo page interface
    /// </summary>
    public interface IAssemblyInfoPage : IPage
    {
    }
}

using Drive.Services.Interfaces;

namespace Drive.FrameworkExtensions
{
    /// <summary>
    /// The application's context as a presenter holds it: its services.
    /// </summary>
    public interface IApplicationContext
    {
        IServiceFactory Services { get; }
    }
}

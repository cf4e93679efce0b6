namespace Drive.Services.Interfaces
{
    /// <summary>
    /// The application's services as one set (imported under this name by the my-car-location presenter).
    /// </summary>
    public interface IApplicationServices
    {
    }
}

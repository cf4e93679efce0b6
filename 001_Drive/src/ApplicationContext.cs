using Drive.Factories.Interfaces;
using Drive.Services.Interfaces;

namespace Drive
{
    public class ApplicationContext
    {
        /// <summary>
        /// Static and settable, shared by the whole app.
        /// </summary>
        public static INmaaProvider Nmaa { get; set; }
        public static IServiceFactory Services { get; set; }
    }
}

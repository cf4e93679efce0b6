/*
 * Holds app-wide static providers; the interface's Services member returns the same static value,
 * so every instance exposes one shared factory.
 */
using Drive.Factories.Interfaces;
using Drive.FrameworkExtensions;
using Drive.Services.Interfaces;

namespace Drive
{
    public class ApplicationContext : IApplicationContext
    {
        public static INmaaProvider Nmaa { get; set; }
        public static IServiceFactory Services { get; set; }

        IServiceFactory IApplicationContext.Services
        {
            get { return Services; }
        }
    }
}

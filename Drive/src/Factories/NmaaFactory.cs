using System;
using System.Reflection;
using System.Windows;
using Drive.Factories.Interfaces;
using Drive.FrameworkExtensions;
using Drive.Services;
using Nokia.CALTATO;

namespace Drive.Factories
{
    /// <summary>
    /// Makes the map engine's objects for the app. The runtime, the guidance and the commute engine
    /// exist once; finders and requests are new on each call.
    /// </summary>
    public class NmaaFactory : INmaaProvider
    {
        private IMyRoute myRoute;

        /// <summary>
        /// Starts the engine runtime on the UI thread's dispatcher, for this app version and screen.
        /// </summary>
        public IRuntime CreateRuntime()
        {
            string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            return Runtime.GetInstance(new UIThreadDispatcher(Deployment.Current.Dispatcher), version,
                ScreenResolutionHelper.PhysicalWidth, ScreenResolutionHelper.PhysicalHeight);
        }

        public IFinder CreateFinder()
        {
            return new Finder();
        }

        public IReverseGeocodeRequest CreateReverseGeocodeRequest(SearchType type, IGeoCoordinates position)
        {
            return new ReverseGeocodeRequest(type, new GeoCoordinates(position.Latitude, position.Longitude));
        }

        public IMapMatcherObserver CreateMapMatcherObserver()
        {
            return new MapMatcherObserver();
        }

        public IGuidance GetGuidance()
        {
            return Guidance.Instance();
        }

        public IDriveSimulator CreateDriveSimulator()
        {
            return new DriveSimulator();
        }

        public IVoiceList CreateVoiceList()
        {
            return new VoiceList();
        }

        public IMyRoute GetMyRoute()
        {
            return myRoute ?? (myRoute = new MyRoute());
        }

        public T Create<T>(object[] args) where T : class
        {
            return (T)Activator.CreateInstance(typeof(T), args);
        }
    }
}

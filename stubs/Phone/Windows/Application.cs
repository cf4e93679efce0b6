// Stand-in for the phone platform: System.Windows.Application, Deployment, MessageBox and resource streams.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Resources;
using System.Windows.Threading;

namespace System.Windows
{
    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled) { ExceptionObject = ex; Handled = handled; }
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class StartupEventArgs : EventArgs { }

    public sealed class ApplicationServiceContext { }

    public interface IApplicationService
    {
        void StartService(ApplicationServiceContext context);
        void StopService();
    }

    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        ResourceDictionary resources = new ResourceDictionary { WithTheme = true };
        public ResourceDictionary Resources { get => resources; set { resources = value ?? new ResourceDictionary(); resources.WithTheme = true; } }

        UIElement rootVisual;
        /// <summary>The element the phone shows; can be set once.</summary>
        public UIElement RootVisual
        {
            get => rootVisual;
            set
            {
                if (rootVisual != null && rootVisual != value) throw new InvalidOperationException("RootVisual can be set only once.");
                rootVisual = value;
                value?.SetLive(true);
            }
        }

        public List<object> ApplicationLifetimeObjects { get; } = new List<object>();
        public Interop.SilverlightHost Host { get; } = new Interop.SilverlightHost();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;
        public event StartupEventHandler Startup;
        public event EventHandler Exit;
        /// <summary>Set once Terminate was called (the host ends the program).</summary>
        public bool IsTerminated { get; private set; }

        public void Terminate()
        {
            IsTerminated = true;
            Exit?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Builds the component's element tree from the XAML stored under the pack URI.</summary>
        public static void LoadComponent(object component, Uri resourceLocator) => Xaml.XamlLoader.LoadComponent(component, resourceLocator);

        /// <summary>A resource of the program ("/Assembly;component/path") or a content file ("path").</summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            var s = Xaml.XamlLoader.OpenResource(uriResource);
            return s == null ? null : new StreamResourceInfo(s, null);
        }

        internal static bool RaiseUnhandled(Exception e)
        {
            var app = Current;
            if (app?.UnhandledException == null) return false;
            var args = new ApplicationUnhandledExceptionEventArgs(e, false);
            app.UnhandledException(app, args);
            return args.Handled;
        }

        internal void RaiseStartup() => Startup?.Invoke(this, new StartupEventArgs());
    }

    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public sealed class Deployment : DependencyObject
    {
        public static Deployment Current { get; } = new Deployment();
    }

    /// <summary>Message boxes: the host answers them (default OK) and sees what was shown.</summary>
    public static class MessageBox
    {
        /// <summary>Answers a message box (text, caption, buttons); default: OK.</summary>
        public static Func<string, string, MessageBoxButton, MessageBoxResult> Answer { get; set; }
        /// <summary>Raised with the text and caption of each message box shown.</summary>
        public static event Action<string, string> Shown;

        public static MessageBoxResult Show(string messageBoxText) => Show(messageBoxText, "", MessageBoxButton.OK);
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Shown?.Invoke(messageBoxText, caption);
            return Answer?.Invoke(messageBoxText, caption, button) ?? MessageBoxResult.OK;
        }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream, string contentType) { Stream = stream; ContentType = contentType; }
        public Stream Stream { get; }
        public string ContentType { get; }
    }
}

namespace System.Windows.Interop
{
    /// <summary>The phone's screen: a WVGA portrait screen (480 × 800 view pixels, scale 100) unless the host says otherwise.</summary>
    public sealed class Content
    {
        public double ActualWidth { get; set; } = 480;
        public double ActualHeight { get; set; } = 800;
        public int ScaleFactor { get; set; } = 100;
        public bool IsFullScreen { get; set; } = true;
        public event EventHandler Resized;
        public event EventHandler FullScreenChanged;
    }

    public sealed class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
        public bool EnableRedrawRegions { get; set; }
        public bool EnableCacheVisualization { get; set; }
    }

    public sealed class SilverlightHost
    {
        public Content Content { get; } = new Content();
        public Settings Settings { get; } = new Settings();
    }
}

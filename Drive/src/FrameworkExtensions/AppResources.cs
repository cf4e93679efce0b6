using System.Windows;

namespace Drive.FrameworkExtensions
{
    /// <summary>
    /// Typed access to the application's resources (App.xaml).
    /// </summary>
    public static class AppResources
    {
        public static T Get<T>(string key)
        {
            return (T)Application.Current.Resources[key];
        }
    }
}

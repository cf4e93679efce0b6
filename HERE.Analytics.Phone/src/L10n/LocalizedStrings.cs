using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using HERE.Analytics.Phone.L10n.Resx;

namespace HERE.Analytics.Phone.L10n
{
    /// <summary>
    /// Provides access to string resources.
    /// </summary>
    public class LocalizedStrings
    {
        /// <summary>
        /// One shared instance, reachable from XAML bindings. The AppResources constructor is
        /// internal, so only this assembly can create it.
        /// </summary>
        private static AppResources localizedResources = new AppResources();

        /// <summary>
        /// Gets the localize resources.
        /// </summary>
        public static AppResources LocalizedResources { get { return localizedResources; } }
    }
}

using System.Windows.Media.Animation;
using Drive.Services.Interfaces;

namespace Drive.Utils
{
    /// <summary>
    ///  Easy access to debug options
    /// </summary>
    public class DebugConfig
    {
        /// <summary>
        /// The storage service is read once, when the class is first touched, so the application
        /// services must be set up before any debug option is used.
        /// </summary>
        private static ISettingsStorageService settingsStorage = Drive.ApplicationContext.Services.Storage;
        /// <summary>
        /// Null means the page counter setting has not been read yet; after the first get, reads
        /// come from this cache rather than from storage.
        /// </summary>
        private static bool? pageCounterEnabled = null;

        #region Public properties

        /// <summary>
        /// Gets or sets a value indicating whether NMAA logging should be enabled. 
        /// Default value is false.
        /// </summary>
        /// <value>
        ///   <c>true</c> if NMAA logging is enabled; otherwise, <c>false</c>.
        /// </value>
        public static bool NMAALoggingEnabled
        {
            get { return settingsStorage.GetValueOrDefault<bool>("debug.loggingEnabled", false); }
            set { settingsStorage.AddOrUpdateValue("debug.loggingEnabled", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether GPS logging should be enabled.
        /// Default value is false.
        /// </summary>
        /// <value>
        ///   <c>true</c> if GPS logging is enabled; otherwise, <c>false</c>.
        /// </value>
        public static bool MapMatcherLogging
        {
            // The getter always returns false, whatever was stored under
            // "debug.gpsPositionLogging" through the setter.
            get { return false; }
            set { settingsStorage.AddOrUpdateValue("debug.gpsPositionLogging", value); }
        }

        /// <summary>
        /// Default value is false when nothing is stored under
        /// "debug.simulateRemainingChargePercent".
        /// </summary>
        public static bool SimulateRemainingChargePercent
        {
            get { return settingsStorage.GetValueOrDefault<bool>("debug.simulateRemainingChargePercent", false); }
            set { settingsStorage.AddOrUpdateValue("debug.simulateRemainingChargePercent", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether reference position icon should be drawn on map.
        /// Default value is false.
        /// </summary>
        /// <value>
        ///   <c>true</c> if reference position icon should be drawn on map is enabled; otherwise, <c>false</c>.
        /// </value>
        public static bool ShowReferencePositionIcon
        {
            get { return settingsStorage.GetValueOrDefault<bool>("debug.showReferenceIcon", false); }
            set { settingsStorage.AddOrUpdateValue("debug.showReferenceIcon", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether rerouting debug information should be displayed.
        /// Default value is false.
        /// </summary>
        /// <value>
        ///   <c>true</c> if rerouting debug info should be displayed; otherwise, <c>false</c>.
        /// </value>
        public static bool ShowReroutingDebugInfo
        {
            get { return settingsStorage.GetValueOrDefault<bool>("debug.showReroutingDebugInfo", false); }
            set { settingsStorage.AddOrUpdateValue("debug.showReroutingDebugInfo", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether logging of the page counter is enabled.
        /// Default value is false.
        /// </summary>
        /// <value>
        ///   <c>true</c> if page counter logging is enabled; otherwise, <c>false</c>.
        /// </value>
        public static bool PageCounterEnabled
        {
            get {
                // The stored value is loaded only on the first get; later changes made to storage
                // directly, without this setter, are not seen.
                if (!pageCounterEnabled.HasValue)
                {
                    pageCounterEnabled = settingsStorage.GetValueOrDefault<bool>("debug.pageCounterEnabled", false);
                }

                return pageCounterEnabled.Value; }
            set
            {
                // Storage and cache are both updated, so the next get returns the new value
                // without another storage read.
                settingsStorage.AddOrUpdateValue("debug.pageCounterEnabled", value);
                pageCounterEnabled = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether force writing to the backup catalog in MyRouteLibrary is enabled.
        /// Default value is false.
        /// </summary>
        /// <value>
        ///   <c>true</c> if force writing is enabled; otherwise, <c>false</c>.
        /// </value>
        public static bool MyRouteForceBackupCatalogEnabled
        {
            get { return settingsStorage.GetValueOrDefault<bool>("debug.myRouteForceBackupCatalogEnabled", false); }
            set { settingsStorage.AddOrUpdateValue("debug.myRouteForceBackupCatalogEnabled", value); }
        }

        /// <summary>
        /// Gets or sets the easing function for DrawerMenu
        /// </summary>
        public static IEasingFunction DrawerMenuEasingFunction
        {
            // Returns null when no easing function is stored; callers must handle a null easing.
            get { return settingsStorage.GetValueOrDefault<IEasingFunction>("debug.DrawerMenuEasingFunction", null); }
            set { settingsStorage.AddOrUpdateValue("debug.DrawerMenuEasingFunction", value); }
        }

        /// <summary>
        /// Gets or sets the duration of the animation for DrawerMenu when it needs only a very small movement.
        /// </summary>
        public static double DrawerMenuMinDuration
        {
            // Default is 200 when nothing is stored.
            get { return settingsStorage.GetValueOrDefault<double>("debug.DrawerMenuMinDuration", 200); }
            set { settingsStorage.AddOrUpdateValue("debug.DrawerMenuMinDuration", value); }
        }

        /// <summary>
        /// Gets or sets the duration of the animation for DrawerMenu when it needs to be moved fully 
        /// i.e. when it gets/leaves its final on/off position.
        /// </summary>
        public static double DrawerMenuMaxDuration
        {
            // Default is 600 when nothing is stored.
            get { return settingsStorage.GetValueOrDefault<double>("debug.DrawerMenuMaxDuration", 600); }
            set { settingsStorage.AddOrUpdateValue("debug.DrawerMenuMaxDuration", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether logging the background agent is enabled.
        /// Default value is false.
        /// </summary>
        public static bool EnableBackgroundAgentLog
        {
            get { return settingsStorage.GetValueOrDefault<bool>("debug.EnableBackgroundAgentLog", false); }
            set { settingsStorage.AddOrUpdateValue("debug.EnableBackgroundAgentLog", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether background agent should start scheduling immediately after 
        /// initial start.
        /// </summary>
        public static bool RunBackgroundAgentContinuously
        {
            // Default value is false.
            get { return settingsStorage.GetValueOrDefault<bool>("debug.RunBackgroundAgentContinuously", false); }
            set { settingsStorage.AddOrUpdateValue("debug.RunBackgroundAgentContinuously", value); }
        }

        #endregion

    }
}

using Drive.Entities;
using System;

namespace Drive.Services.Interfaces
{
    /// <summary>
    /// Provides settings for a behavior of fields within the application.
    /// </summary>
    public interface IAppSettingsService
    {
        /// <summary>
        /// Listeners subscribe to these change events to react when a setting is assigned.
        /// </summary>
        event EventHandler<EventArgs> UnitsChanged;
        event EventHandler<EventArgs> LocationEnabledChanged;

        /// <summary>
        /// Raised when Online changes, which governs whether the Maps API may be contacted.
        /// </summary>
        event EventHandler<EventArgs> OnlineChanged;
        event EventHandler<EventArgs> MyRouteUserEnabledChanged;

        /// <summary>
        /// Sets or gets values which specifies which system of units should be used in the entire application.
        /// </summary>
        UnitSystem Unit { get; set; }

        /// <summary>
        /// Sets or gets a flag to configure if the device is permitted to communicate with the Maps API.
        /// </summary>
        bool Online { get; set; }

        /// <summary>
        /// Gets a value which indicates if the selected system (and the current culture?) uses metric system.
        /// </summary>
        bool IsMetric { get; }

        /// <summary>
        /// Sets a flag which says that location is allowed to be turned on.
        /// </summary>
        bool LocationEnabled { get; set; }

        /// <summary>
        /// Sets a flag which switches between high accuracy of positioning or power consumption optimized mode.
        /// </summary>
        bool GPSPowerSavingEnabled { get; set; }

        /// <summary>
        /// Boolean flag to check whether My Car location info box is shown or not.
        /// </summary>
        bool MyCarLocationInfoShown { get; set; }
        /// <summary>
        /// First-time-use markers. Once set, they stop the matching introduction from being
        /// repeated.
        /// </summary>
        bool FTUVoiceDownloadDone { get; set; }
        bool FTUNavigationLicenseShown { get; set; }

        /// <summary>
        /// Records whether the app currently runs in the background, so settings consumers can take
        /// that into account.
        /// </summary>
        bool RunningInBackground { get; set; }

        /// <summary>
        /// Id of the last user account used with Drive
        /// </summary>
        String SavedAccountId { get; set; }

        /// <summary>
        /// Id of the last user account used with Drive before signing out before removing your user settings
        /// </summary>
        string SavedSignedOutAccountId { get; set; }

        /// <summary>
        /// Flag to indicate if map guidance should continue if GPS position is lost when driving through for example a long tunnel
        /// The dead rekoning may not function which will render the guidance useless so in the name of safety the map guidance must stop
        /// </summary>
        bool AllowPartiallyNavigationAlways { get; set; }

        /// <summary>
        /// Flag to indicate whether the User has set "My Commute" flag to positive or not.
        /// </summary>
        bool MyRouteUserEnabled { get; set; }

        /// <summary>
        /// Flag to indicate whether the FTU for "My Commute" has been completed or not.
        /// </summary>
        bool MyRouteFTUIntroDone { get; set; }

        /// <summary>
        /// Flag to indicate whether the FTU for "My Commute setup has been completed or not.
        /// </summary>
        bool MyRouteFTUSetupDone { get; set; }

        /// <summary>
        /// Flag to indicate whether the FTU for "My Commute pin to start" has been completed or not.
        /// </summary>
        bool MyRouteFTUPinToStartDone { get; set; }

        /// <summary>
        /// Last time successfully finished SyncFull() executed by hand or automatically.
        /// </summary>
        DateTime? LastCommuteSync { get; set; }

        /// <summary>
        /// Flag to indicate whether User toggled the auto-sorting of the commutes to "enabled".
        /// </summary>
        bool IsAutoSyncEnabled { get; set; }


        /// <summary>
        /// Flag to indicate if the auto-sorting of the commutes should be resumed after PAL is not used for drive anymore.
        /// </summary>
        bool ReenableAutoSync { get; set; }
    }
}

using HERE.Analytics.Model;

namespace HERE.Analytics
{
    /// <summary>
    /// Landscape is the first member and so has the value 0. A default Orientation therefore reads
    /// as Landscape, and reordering the members changes the stored numeric values.
    /// </summary>
    internal enum Orientation
    {
        Landscape,
        Portrait
    }

    /// <summary>
    /// Platform information service.
    /// </summary>
    internal interface IPlatformInformationService
    {
        /// <summary>
        /// Gets the device info.
        /// </summary>
        /// <value>The device info.</value>
        Device DeviceInfo { get; }
        /// <summary>
        /// Gets the network info.
        /// </summary>
        /// <value>The network info.</value>
        Network NetworkInfo { get; }
        /// <summary>
        /// Gets the application info.
        /// </summary>
        /// <value>The app info.</value>
        ApplicationInfo ApplicationInfo { get; }
        /// <summary>
        /// Gets the display info.
        /// </summary>
        /// <value>The display info.</value>
        Display DisplayInfo { get; }
        /// <summary>
        /// Gets the language code.
        /// </summary>
        /// <value>The language code.</value>
        string LanguageCode { get; }
        /// <summary>
        /// Gets the operating system info.
        /// </summary>
        /// <value>The operating system info.</value>
        OperatingSystem OperatingSystemInfo { get; }
        /// <summary>
        /// Gets the screen orientation.
        /// </summary>
        /// <value>The screen orientation.</value>
        Orientation ScreenOrientation { get; }
        /// <summary>
        /// Gets the wifi status.
        /// </summary>
        /// <value>The wifi status.</value>
        Wifi Wifi { get; }

        /// <summary>
        /// Gets a value indicating whether user opted out of Analytics / DataCollection based on ncm preferences.
        /// </summary>
        /// <value><c>true</c> if this user is opt out; otherwise, <c>false</c>.</value>
        bool IsNacOptedOut { get; }
    }
}

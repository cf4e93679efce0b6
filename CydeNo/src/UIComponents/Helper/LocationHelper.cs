using System;
using System.Device.Location;
using System.Globalization;
using Microsoft.Phone.Controls;
using System.Windows;
using Microsoft.Phone.Maps.Controls;
using CydeNo.i18n;
using CydeNo.OneWorld;
using CydeNo.Services;
using CydeNo.Services.Entities.Place;
using CydeNo.UIProcess;

namespace CydeNo.UIComponents.Helper
{
    /// <summary>
    /// Static helpers for the positioning state; waitingForStatus is shared across all callers, so
    /// only one StatusChanged subscription is pending at a time.
    /// </summary>
    public class LocationHelper
    {
        /// <summary>
        /// Indicates whether the device is already waiting for a valid status of
        /// the positioning subsystem.
        /// </summary>
        private static bool waitingForStatus;

        /// <summary>
        /// Checks for the availability of positioning on the device level,
        /// e.g. satellites are visible or WIFI positioning is available.
        /// For checking the availability of positioning for the application itself,
        /// use the CheckPositioningEnabled function.
        /// </summary>
        public static bool IsPositioningEnabled
        {
            // Initializing and NotAvailable both count as enabled here; only Disabled yields
            // false.
            get { return MapService.Current.MapControl.LocationSource.Status != LocationStatus.Disabled; }
        }

        /// <summary>
        /// Checks if the SearchResult has a valid locaiton.
        /// </summary>
        /// <param name="result">SearchResult that is checked for a valid location.</param>
        /// <returns>true if the result object has a valid location, false otherwise.</returns>
        public static bool HasValidLocation(SearchResult result)
        {
            return (result != null && result.Location != null && !result.Location.IsUnknown);
        }

        /// <summary>
        /// Checks if the given location is missing or unknown.
        /// </summary>
        /// <param name="location">Location that is checked.</param>
        /// <returns>true if the location is null or unknown, false otherwise.</returns>
        public static bool IsLocationInvalid(GeoCoordinate location)
        {
            return (location == null || location.IsUnknown);
        }

        /// <summary>
        /// Checks if the positioning is enabled from the application point of view.
        /// This depends on the user setting of the IsUserPositioningEnabled property.
        /// This function does not depend on the availability of positioning.
        /// To check on the availability of positioning on the device level, use
        /// the IsPositioningEnabled function.
        /// </summary>
        /// <returns>true if the user has enabled user positioning in the application settings.
        /// false, if user positioning is disabled.</returns>
        public static bool IsApplicationPositioningEnabled()
        {
            return SettingsService.Current.ApplicationSettings.IsUserPositioningEnabled;
        }

        /// <summary>
        /// Checks if positioning is enabled for the application.
        /// It checks the availability of positioning on the device level and
        /// takes the status of the relevant positioning system into account.
        /// Since this function is likely to be called from within the application
        /// context, the applyDefaultHandling parameter can be toggled to include
        /// the default handling for common positioning issues.
        /// This function does not depend on the availability of positioning.
        /// To check on the availability of positioning on the device level only, use
        /// the IsPositioningEnabled function.
        /// </summary>
        /// <param name="applyDefaultHandling">By default, a message box is shown when positioning is
        /// disabled on the device level. If applyDefaultHandling is false, this message is not shown.</param>
        /// <param name="showEnableGpsMessage">If set the the GPS-disabled message box is shown. </param>
        /// <returns>true if positioning is enabled on the device level and taking the status of the
        /// positioning system into account.
        /// false, if user positioning is disabled. Otherwise false is returned.</returns>
        public static bool CheckPositioningEnabled(bool applyDefaultHandling = true, bool showEnableGpsMessage = true)
        {
            var ls = MapService.Current.MapControl.LocationSource;

            // If the user turned off GPS for the app or for
            // all apps, and then returns here...               
            if (applyDefaultHandling && !waitingForStatus && (ls.Status == LocationStatus.Initializing || ls.Status == LocationStatus.NotAvailable))
            {
                // ...and they turned off GPS for all apps, we don't know if GPS is
                // disabled or if it's just warming up. So rather than merely
                // testing whether the most recently fired event indicates warmup or
                // disabled, we need to kick off the engine and watch for the status change.
                waitingForStatus = true;
                // The handler detaches itself once the status leaves Initializing and
                // NotAvailable, and waitingForStatus blocks a second subscription until then.
                ls.StatusChanged += OnStatusChanged;
            }

            // ...otherwise, since they've turned off GPS only for our
            // app, we can reasonably alert them.
            if (ls.Status == LocationStatus.Disabled)
            {
                // Ref: http://msdn.microsoft.com/en-us/library/ff967559%28v=vs.105%29.aspx
                var rather = Application.Current.GetRootFrame();

                // If the setting isn't turned on, the user was asked and said no.
                if (!SettingsService.Current.ApplicationSettings.IsUserPositioningEnabled)
                {
                    // When showEnableGpsMessage is false and the app setting is off, nothing is
                    // shown and the result falls through to IsPositioningEnabled.
                    if (showEnableGpsMessage)
                    {
                        // If the user has already refused to have the application turn on GPS
                        // don't show a message box again if we are in the settings page.
                        if ((rather == null || !(rather.Content is UIProcess.Settings)))
                        {
                            // Skipped while the settings page is the root frame content, so the
                            // user is not asked again where they are editing that setting.
                            MessageBoxResult result = MessageBox.Show(LocalizedResourceStrings.POSITIONING_APP_DISABLED_DIALOG_MESSAGE,
                                LocalizedResourceStrings.POSITIONING_APP_DISABLED_DIALOG_CAPTION, MessageBoxButton.OKCancel);
                            if (result == MessageBoxResult.OK)
                            {
                                // Turn on the user GPS setting and then attempt to restart GPS.
                                SettingsService.Current.ApplicationSettings.IsUserPositioningEnabled = true;
                                MapService.Current.MapControl.LocationSource.Start();
                                // The recursive call passes only applyDefaultHandling, so
                                // showEnableGpsMessage reverts to true; if the status is still
                                // Disabled and the setting is now on, the system-disabled message
                                // is shown instead of asking again.
                                return CheckPositioningEnabled(applyDefaultHandling);
                            }
                        }
                    }
                }
                else
                {
                    // The app setting is on yet the source is Disabled, so positioning is off on
                    // the device; this dialog has only an OK button and changes nothing.
                    MessageBox.Show(LocalizedResourceStrings.POSITIONING_SYSTEM_DISABLED_DIALOG_MESSAGE,
                        LocalizedResourceStrings.POSITIONING_SYSTEM_DISABLED_DIALOG_CAPTION, MessageBoxButton.OK);
                }
            }

            // Return true for valid cases, false for invalid
            return (IsPositioningEnabled);
        }

        #region ParseLocationRectangle

        /// <summary>
        /// Parses locationRectangle from text.
        /// It understands to formats: NW, SE or NW SE.
        /// </summary>
        /// <param name="text">String in the form NW, SE (or "NW SE")</param>
        /// <returns>LocationRectangle or null is ethe text could not be parsed </returns>
        public static LocationRectangle ParseLocationRectangle(string text)
        {
            // nothing to parse
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            // Any parse or index failure, in either format, ends in the catch and yields null
            // rather than throwing.
            try
            {
                // first try: NORTH, WEST, SOUTH, EAST
                var tokens = text.Replace(" ", string.Empty).Split(',');
                // All spaces are removed first, so "52.5, 13.3, 52.4, 13.5" gives four tokens:
                // North 52.5, West 13.3, South 52.4, East 13.5.
                if (tokens.Length == 4)
                {
                    return new LocationRectangle
                    {
                        North = Double.Parse(tokens[0], CultureInfo.InvariantCulture),
                        West = Double.Parse(tokens[1], CultureInfo.InvariantCulture),
                        South = Double.Parse(tokens[2], CultureInfo.InvariantCulture),
                        East = Double.Parse(tokens[3], CultureInfo.InvariantCulture)
                    };
                }

                // second try: NW SE
                tokens = text.Replace(", ", ",").Split(' ');
                // A space in the input, such as "52.5,13.3 52.4,13.5", splits it into the NW pair
                // and the SE pair; with fewer than two parts, indexing tokens[1] throws and
                // returns null.
                var northWestTokens = tokens[0].Split(',');
                var southEastTokens = tokens[1].Split(',');

                return new LocationRectangle
                {
                    North = Double.Parse(northWestTokens[0], CultureInfo.InvariantCulture),
                    West = Double.Parse(northWestTokens[1], CultureInfo.InvariantCulture),
                    South = Double.Parse(southEastTokens[0], CultureInfo.InvariantCulture),
                    East = Double.Parse(southEastTokens[1], CultureInfo.InvariantCulture)
                };
            }
            catch
            {
                // text could not be parse use default
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Reads the status from the source itself rather than the event argument, and ignores the
        /// wait states.
        /// </summary>
        private static void OnStatusChanged(object sender, LocationStatus status)
        {
            var ls = MapService.Current.MapControl.LocationSource;

            // If the status is anything other than wait states, we know
            // that we can happily do our normal thing.
            if (ls.Status != LocationStatus.Initializing && ls.Status != LocationStatus.NotAvailable)
            {
                // Cleared before the handler detaches, so the re-check below may subscribe again
                // if needed.
                waitingForStatus = false;

                // We still don't want to recursively detect anything right now, though—just
                // the first time—so let's detach our handler until
                // next time, since we no longer need it to indicate a possibly invalid transition.
                ls.StatusChanged -= OnStatusChanged;
                // Now that the settings are in place and we've established
                // that we really don't want to use the GPS, let's do the check
                // again and handle things normally.
                CheckPositioningEnabled(false);
            }
        }
    }
}

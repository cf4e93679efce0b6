/*
 * Formats how long ago a timestamp was as a localized "last synced" phrase. It also starts a
 * background load of collections and then favorites from the current service, and synchronizes
 * afterwards when remote favorites are reachable. The two methods share no state.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using CydeNo.Services;

using Collection = CydeNo.Services.Entities.Collection;
using Place=CydeNo.Services.Entities.Place.Place;

namespace CydeNo.UIComponents.Helper
{
    /// <summary>
    /// FavoritesHelper 
    /// </summary>
    public static class FavoritesHelper
    {
        /// <summary>
        /// Compares against local DateTime.Now and picks the coarsest unit that applies. For
        /// example, 90 days gives 90/30 = 3 months, 45 days gives the one-month text, and 5 hours
        /// gives the hours text. A timestamp in the future yields negative components and ends in
        /// the moments-ago text.
        /// </summary>
        public static string FormatLastSyncedString(DateTime timestamp)
        {
            TimeSpan ts = DateTime.Now.Subtract(timestamp);

            if (ts.Days > 60)
            {
                return string.Format(i18n.LocalizedResourceStrings.FAVORITES_LASTSYNC_MONTHS, ts.Days / 30);
            }
            else if (ts.Days >= 30)
            {
                return i18n.LocalizedResourceStrings.FAVORITES_LASTSYNC_1MONTH;
            }
            else if (ts.Days > 2)
            {
                return string.Format(i18n.LocalizedResourceStrings.FAVORITES_LASTSYNC_DAYS, ts.Days);
            }
            else if (ts.Days >= 1)
            {
                return i18n.LocalizedResourceStrings.FAVORITES_LASTSYNC_1DAY;
            }
            else if (ts.Hours > 2)
            {
                // Here Days is zero, so Hours is the whole elapsed hours, from 3 to 23.
                return string.Format(i18n.LocalizedResourceStrings.FAVORITES_LASTSYNC_HOURS, ts.Hours);
            }
            else if (ts.Hours >= 1)
            {
                return i18n.LocalizedResourceStrings.FAVORITES_LASTSYNC_1HOUR;
            }
            else if (ts.Minutes > 1)
            {
                return string.Format(i18n.LocalizedResourceStrings.FAVORITES_LASTSYNC_MINUTES, ts.Minutes);
            }
            else if (ts.Minutes <= 1)
            {
                return i18n.LocalizedResourceStrings.FAVORITES_LASTSYNC_MOMENTSAGO;
            }

            return string.Empty;
        }

        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Doesn't really matter that it is using the same exception as OpenFavoritesAction.GetInstance")]
        public static async void FetchFavorites()
        {
            if (ScbeService.Current != null)
            {
                await ScbeService.Current.GetAllCollectionsAsync();
                await ScbeService.Current.GetAllFavoritesAsync();

                // Synchronize runs only after both fetches have completed and only when remote
                // favorites are reported accessible.
                if (ScbeService.Current.RemoteFavoritesAccessable)
                {
                    ScbeService.Current.Synchronize();
                }
            }
        }
    }
}

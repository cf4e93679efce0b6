/*
 * Extension methods that answer questions about an IFavoritesService by querying its Favorites
 * sequence. They cover lookups by id or by Destination.Equals, emptiness, distance filtering, and
 * building a placeholder destination whose title no favorite already uses. None of them change the
 * favorites.
 */
using Drive.Common.Assets.i18n;
using Drive.Entities;
using Drive.Services.Interfaces;
using System.Device.Location;
using System.Collections.Generic;
using System.Linq;

namespace Drive.Utils
{
    public static class FavoritesHelper
    {
        /// <summary>
        /// Returns the first favorite with that id, or null when none has it.
        /// </summary>
        public static Destination GetFavoriteById(this IFavoritesService favoritesService, int id)
        {
            Destination destination = favoritesService.Favorites.FirstOrDefault(x => x.FavoriteId == id);

            return destination;
        }

        public static int GetFavoriteId(this IFavoritesService favoritesService, Destination destination)
        {
            // A positive FavoriteId on the destination is returned as is; otherwise the id comes
            // from the first favorite equal to it. If no favorite is equal, FirstOrDefault gives
            // null and reading FavoriteId throws, so callers must pass a destination that has its
            // own id or is in the list.
            int id = destination.FavoriteId > 0 ? destination.FavoriteId : favoritesService.Favorites.FirstOrDefault(x => x.Equals(destination)).FavoriteId;

            return id;
        }

        public static bool IsEmpty(this IFavoritesService favoritesService)
        {
            bool isEmpty = !favoritesService.Favorites.Any();

            return isEmpty;
        }

        public static bool IsFavorite(this IFavoritesService favoritesService, Destination destination)
        {
            // Membership uses Destination.Equals, not the id, so a separate object with equal
            // content counts as a favorite.
            bool isFavorite = favoritesService.Favorites.Any(x => x.Equals(destination));

            return isFavorite;
        }

        public static string GetUndefinedFavoriteTitle(this IFavoritesService favoritesService)
        {
            string format = StringResources.wp7_drive_undefined_location_item;

            // Counts up from 1 until the formatted title matches no favorite's CustomTitle; with
            // the titles for 1 and 2 taken, the one for 3 is returned. Gaps are reused: if only 2
            // is taken, 1 is returned.
            int i = 1;
            string candidateTitle = string.Format(format, i);
            while (favoritesService.Favorites.Where(x => x.CustomTitle == candidateTitle).Any())
            {
                i++;
                candidateTitle = string.Format(format, i);
            }

            return candidateTitle;
        }

        /// <summary>
        /// The new destination gets the next free placeholder title and Type "Unknown"; it is not
        /// added to the favorites here.
        /// </summary>
        public static Destination GetUndefinedLocation(this IFavoritesService favoritesService, GeoCoordinate position)
        {
            var undefinedLocationDestination =
                new Destination
                {
                    Position = position,
                    CustomTitle = favoritesService.GetUndefinedFavoriteTitle(),
                    Type = "Unknown"
                };

            return undefinedLocationDestination;
        }

        public static IEnumerable<Destination> GetFavoriteInRange(this IFavoritesService favoritesService, GeoCoordinate center, double radius)
        {
            // Keeps favorites whose distance to center, in meters as GetDistanceTo reports it, is
            // at most radius, nearest first. The query is lazy: it reads Favorites again each time
            // the result is enumerated.
            var filteredResult = favoritesService.Favorites.Where(item => item.Position.GetDistanceTo(center) <= radius)
                .OrderBy(item => item.Position.GetDistanceTo(center));

            return filteredResult;
        }
    }
}

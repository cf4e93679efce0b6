/*
 * Builds SearchResult entries from venue objects and loads localized facility category names from
 * isolated storage. Building and space conversions create Place objects and add them to the place
 * cache, while floor facility conversions produce plain uncached results; the ISpace overload
 * picks one of them at run time. InitializeFacilityNames waits for place service initialization,
 * then reads a default and a localized name table and passes both to Facility.SetCategoryNames.
 */
using Microsoft.Phone.Maps.Controls;
using CydeNo.OneWorld.Venue.Dto;
using CydeNo.OneWorld.Venue.ViewModels;
using CydeNo.Services;
using CydeNo.Services.Entities.Place;
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using CydeNo.OneWorld.Venue.Helpers;

namespace CydeNo.UIComponents.Venue.Helpers
{
    public static class DataHelper
    {
        #region Properties
        /// <summary>
        /// Serializes the facility-name load, which can be entered directly and from the
        /// initialization event.
        /// </summary>
        private static readonly object Locker = new object();
        /// <summary>
        /// {0} becomes a language code such as en-GB or en.
        /// </summary>
        private const string CategoryNamesPath = @"Places\venuemaps-categories\facilities_{0}.json";
        #endregion

        #region Methods

        #region Generic
        /// <summary>
        /// Needs at least one level, since the location is the center of Levels[0], and a non-null
        /// default venue address, whose fields are copied without a check. Phone and website become
        /// one-element arrays only when non-empty, else null. The result is added to the place
        /// cache before it is returned.
        /// </summary>
        public static SearchResult ToSearchResult(this Building building)
        {
            var address = building.Content.DefaultVenueAddress;
            var result = new Place
            {
                Id = building.Id,
                VenueData = new VenueData { BuildingId = building.Id, BuildingBoundingBox = building.BoundingBox },
                Title = building.Content.DefaultName,
                Location = building.Levels[0].Center,
                BoundingBox = building.BoundingBox,
                Address = new OneWorld.Address 
                {
                    City = address.City,
                    PostalCode = address.PostalCode,
                    Street = address.StreetName,
                    CountryCode = address.CountryCode,
                    District = address.District,
                    HouseNumber = address.HouseNumber,
                },
                Phone = !string.IsNullOrEmpty(building.Content.PhoneNumber) ? new[] {  building.Content.PhoneNumber} : null,
	            Website = !string.IsNullOrEmpty(building.Content.WebSite) ? new[] { building.Content.WebSite } : null,
            };
            PlaceService.PlaceCache.AddToCache(result);
            return result;
        }

        /// <summary>
        /// Unlike the building case, a missing address yields a null Address, and Categories holds
        /// the single resolved category or is null when none is found. Venue data carries the
        /// building id and bounds passed in plus this space's id, venue name and floor.
        /// </summary>
        public static SearchResult ToSearchResult(this Space space, string buildingId, LocationRectangle buildingBoundingBox)
        {
            var address = space.Content.DefaultVenueAddress;
            var category = Helper.CategoriesHelper.Current.GetCategory(space);
            var result = new Place
            {
                Id = space.Id,
                VenueData = new VenueData 
                {
                    BuildingId = buildingId,
                    BuildingBoundingBox = buildingBoundingBox,
                    SpaceId = space.Id,
                    VenueName = space.VenueName,
                    Floor = space.Floor,
                },
                Title = space.Name,
                Location = space.Center,
                BoundingBox = space.BoundingBox,
                Address = (address == null) ? null : new OneWorld.Address
                {
                    City = address.City,
                    PostalCode = address.PostalCode,
                    Street = address.StreetName,
                    District = address.District,
                    HouseNumber = address.HouseNumber,
                },
                Phone = !string.IsNullOrEmpty(space.Content.PhoneNumber) ? new[] {  space.Content.PhoneNumber} : null,
	            Website = !string.IsNullOrEmpty(space.Content.WebSite) ? new[] { space.Content.WebSite } : null,
                Categories = (category != null) ? new[] { category } : null,
            };
            PlaceService.PlaceCache.AddToCache(result);
            return result;
        }

        /// <summary>
        /// Returns a plain SearchResult that is not added to the place cache; its venue data holds
        /// only floor and building details, with no space id.
        /// </summary>
        public static SearchResult ToSearchResult(this FloorFacility facility, string buildingId, LocationRectangle buildingBoundingBox)
        {
            return new SearchResult
            {
                Id = facility.Id,    
                Title = facility.Name,
                Location = facility.Center,
                VenueData = new VenueData
                {
                    Floor = facility.Floor,
                    BuildingId = buildingId,
                    BuildingBoundingBox = buildingBoundingBox,
                },
            };
        }

        /// <summary>
        /// Converts the selected floor facility, then replaces its title with the facility's own
        /// name.
        /// </summary>
        public static SearchResult ToSearchResult(this Facility facility, string buildingId, LocationRectangle buildingBoundingBox)
        {
            var result = facility.SelectedFloorFacility.ToSearchResult(buildingId, buildingBoundingBox);
            result.Title = facility.Name;
            return result;
        }

        /// <summary>
        /// Checks Space, then FloorFacility, then Facility, and the first matching type wins; any
        /// other ISpace, or null, gives null.
        /// </summary>
        public static SearchResult ToSearchResult(this ISpace space, string buildingId, LocationRectangle buildingBoundingBox)
        {
            // Space
            var intSpace = space as Space;
            if (intSpace != null)
            {
                return intSpace.ToSearchResult(buildingId, buildingBoundingBox);
            }

            // Floor Facility
            var intFloorFacility = space as FloorFacility;
            if (intFloorFacility != null)
            {
                return intFloorFacility.ToSearchResult(buildingId, buildingBoundingBox);
            }

            // Facility
            var intFacility = space as Facility;
            if (intFacility != null)
            {
                return intFacility.ToSearchResult(buildingId, buildingBoundingBox);
            }

            return null;
        } 


        /// <summary>
        /// Used to init the fac names.
        /// </summary>
        public static void InitializeFacilityNames()
        {
            // Subscribing before checking the progress flag means names load either now, when no
            // initialization is running, or when it completes.
            PlaceService.Current.InitializationCompleted += OnPackageAssetsInstallationCompleted;
            if (!PlaceService.Current.IsInitializationInProgress)
            {
                OnPackageAssetsInstallationCompleted(PlaceService.Current, null);
            }
        }
        
        private static void OnPackageAssetsInstallationCompleted(object sender, EventArgs eventArgs)
        {
            lock (Locker)
            {
                // Unsubscribes first so later completion events do not reload names through this
                // handler.
                PlaceService.Current.InitializationCompleted -= OnPackageAssetsInstallationCompleted;
                // The en-GB table is always read as the default next to the current language's
                // table; either can be null when its file is missing.
                var defaultNames = GetCategoryNames(@"en-GB");
                var localizedNames = GetCategoryNames(Services.Helper.GetCurrentBrowserConvertedLanguage);
                Facility.SetCategoryNames(defaultNames, localizedNames);
            }
        }

        /// <summary>
        /// Tries the full code first, then the part before the first hyphen: en-GB looks for
        /// facilities_en-GB.json, then facilities_en.json. A missing file gives null, and any
        /// exception while opening or parsing is swallowed and also gives null.
        /// </summary>
        private static Dictionary<string, string> GetCategoryNames(string langCode)
        {
            try
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    string path = string.Format(CategoryNamesPath, langCode);
                    if (!store.FileExists(path))
                    {
                        langCode = langCode.Split('-').FirstOrDefault();
                        path = string.Format(CategoryNamesPath, langCode);
                    }
                    if (store.FileExists(path))
                    {
                        using (var orderingFileStream = store.OpenFile(path, FileMode.Open))
                        {
                            return ServiceHelper.DeserializeJson<Dictionary<string, string>>(orderingFileStream);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }
        #endregion
        #endregion
    }
}

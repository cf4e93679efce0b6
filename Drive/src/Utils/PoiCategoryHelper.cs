/*
 * Maps each PoiCategoryBundle to three things: a localized title, a list-icon URI, and the
 * PoiCategory values to search for. The three methods switch over the same ten bundles in the same
 * order. A bundle with no case gets an empty title, a null URI and an empty list. Adding a bundle
 * therefore means adding a case to all three switches, or it will show without a title, icon or
 * search categories.
 */
using System;
using System.Collections.Generic;

using Drive.Common.Assets.i18n;
using Drive.Services.Interfaces;
using Nokia.CALTATO;

namespace Drive.Utils
{
    public static class PoiCategoryHelper
    {
        /// <summary>
        /// Titles come from the StringResources localized strings, so the text follows the current
        /// UI culture.
        /// </summary>
        public static string GetPoiCategoryBundleTitle(PoiCategoryBundle bundle)
        {
            // Starts as an empty string, so an unmapped bundle returns "" rather than null.
            var title = "";

            switch (bundle)
            {
                case PoiCategoryBundle.CarRepair:
                    title = StringResources.poi_repairservice;
                    break;
                case PoiCategoryBundle.CarRentals:
                    title = StringResources.poi_rental;
                    break;
                case PoiCategoryBundle.CashDispenser:
                    title = StringResources.poi_cashdispenser;
                    break;
                case PoiCategoryBundle.Hospitals:
                    title = StringResources.poi_hospital;
                    break;
                case PoiCategoryBundle.Hotels:
                    title = StringResources.poi_hotel;
                    break;
                case PoiCategoryBundle.Parking:
                    title = StringResources.poi_parkingfacility;
                    break;
                case PoiCategoryBundle.PetrolStation:
                    title = StringResources.poi_petrolstation;
                    break;
                case PoiCategoryBundle.Police_Emergency:
                    title = StringResources.poi_policeemergency;
                    break;
                case PoiCategoryBundle.PostOffice:
                    title = StringResources.poi_postoffice;
                    break;
                case PoiCategoryBundle.RestArea:
                    title = StringResources.poi_restarea;
                    break;
            }

            return title;
        }

        /// <summary>
        /// Builds a relative URI under the PoiCategories icon folder. It returns null instead of a
        /// URI to the bare folder when the bundle has no icon.
        /// </summary>
        public static Uri GetPoiCategorListItemImageUri(PoiCategoryBundle bundle)
        {
            Uri imageUri = null;
            const string rootPath = "/Assets/Images/ListIcons/PoiCategories/";
            var finalImagePath = "";

            switch (bundle)
            {
                // CarRepair uses the car-dealer icon, matching the first category that
                // GetPoiCategoryList returns for this bundle.
                case PoiCategoryBundle.CarRepair:
                    finalImagePath = "business_cardealer.png";
                    break;
                case PoiCategoryBundle.CarRentals:
                    finalImagePath = "business_carrental.png";
                    break;
                case PoiCategoryBundle.CashDispenser:
                    finalImagePath = "business_atm.png";
                    break;
                case PoiCategoryBundle.Hospitals:
                    finalImagePath = "facilities_hospital.png";
                    break;
                case PoiCategoryBundle.Hotels:
                    finalImagePath = "accommodation_main.png";
                    break;
                case PoiCategoryBundle.Parking:
                    finalImagePath = "facilities_parking.png";
                    break;
                case PoiCategoryBundle.PetrolStation:
                    finalImagePath = "business_petrolstation.png";
                    break;
                case PoiCategoryBundle.Police_Emergency:
                    finalImagePath = "business_police.png";
                    break;
                case PoiCategoryBundle.PostOffice:
                    finalImagePath = "business_post.png";
                    break;
                // RestArea is shown with the public-toilet icon and searches PUBLIC_RESTROOM in
                // GetPoiCategoryList.
                case PoiCategoryBundle.RestArea:
                    finalImagePath = "facilities_publictoilet.png";
                    break;
            }

            // The empty check is what separates an unmapped bundle from a mapped one, so each case
            // must set a non-empty file name.
            if (!string.IsNullOrEmpty(finalImagePath))
            {
				imageUri = new Uri(rootPath + finalImagePath, UriKind.RelativeOrAbsolute);
            }

            return imageUri;
        }

        /// <summary>
        /// Returns a new list on every call, so callers may change it freely; for an unmapped
        /// bundle it is empty, not null.
        /// </summary>
        public static List<PoiCategory> GetPoiCategoryList(PoiCategoryBundle bundle)
        {
            var poiCategoryList = new List<PoiCategory>();

            switch (bundle)
            {
                // This bundle covers two categories, so a search matches both dealer garages and
                // repair services.
                case PoiCategoryBundle.CarRepair:
                    poiCategoryList.Add(PoiCategory.CAR_DEALER_GARAGE);
                    poiCategoryList.Add(PoiCategory.CAR_REPAIR_SERVICE);
                    break;
                case PoiCategoryBundle.CarRentals:
                    poiCategoryList.Add(PoiCategory.CAR_RENTAL);
                    break;
                case PoiCategoryBundle.CashDispenser:
                    poiCategoryList.Add(PoiCategory.BANK_MONEY_MACHINE_ATM);
                    break;
                case PoiCategoryBundle.Hospitals:
                    poiCategoryList.Add(PoiCategory.MEDICAL_SERVICE);
                    break;
                case PoiCategoryBundle.Hotels:
                    poiCategoryList.Add(PoiCategory.HOTEL);
                    break;
                // Three parking categories are searched together, so one Parking selection finds
                // all of them.
                case PoiCategoryBundle.Parking:
                    poiCategoryList.Add(PoiCategory.PARKING_GARAGE_LOT);
                    poiCategoryList.Add(PoiCategory.PARKING_GARAGE);
                    poiCategoryList.Add(PoiCategory.PARKING_AREA);
                    break;
                case PoiCategoryBundle.PetrolStation:
                    poiCategoryList.Add(PoiCategory.PETROL_STATIONS);
                    break;
                case PoiCategoryBundle.Police_Emergency:
                    poiCategoryList.Add(PoiCategory.POLICE);
                    break;
                case PoiCategoryBundle.PostOffice:
                    poiCategoryList.Add(PoiCategory.POST_OFFICE);
                    break;
                case PoiCategoryBundle.RestArea:
                    poiCategoryList.Add(PoiCategory.PUBLIC_RESTROOM);
                    break;
            }

            return poiCategoryList;
        }
    }
}

/*
 * Map display settings such as landmarks, favorites on the map, 3D, satellite, auto zoom and POI
 * bundles, with one MapSettingsChanged event. POIs, Scheme and DayMode are read-only.
 */
using Nokia.CALTATO;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Drive.Services.Interfaces
{
    /// <summary>
    /// Provides settings regarding display and behavior of maps 
    /// </summary>
    public interface IMapSettingsService
    {
        event EventHandler<EventArgs> MapSettingsChanged;

        bool Landmarks { get; set; }

        bool ShowFavoritesOnMap { get; set; }

        DayNightModes DayNightMode { get; set; }

        bool Perspective3D { get; set; }

        bool Satelite { get; set; }

        List<PoiCategoryBundle> PoiCategories { get; set; }

        bool AutoZoom { get; set; }

        List<PoiCategory> POIs { get; }

        MapScheme Scheme { get; }

        bool DayMode { get; }
    }

    /// <summary>
    /// These bundle values are selected through PoiCategories, while POIs exposes PoiCategory
    /// values.
    /// </summary>
    public enum PoiCategoryBundle
    {
        CarRepair,
        CarRentals,
        CashDispenser,
        Hospitals,
        Hotels,
        Parking,
        PetrolStation,
        Police_Emergency,
        PostOffice,
        RestArea
    }

    /// <summary>
    /// Auto is the third choice next to a fixed Day or Night mode.
    /// </summary>
    public enum DayNightModes
    {
        Day,
        Night,
        Auto
    }
}

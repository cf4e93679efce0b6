/*
 * Chooses a display title for a search result. The fallback is the localized string whose key is
 * the parameter. For a SearchResult, Convert uses the Title when the result is the user's position
 * and has a title. Otherwise it uses PlaceTitle, and failing that a one-line form of the address.
 * Any other value returns the fallback.
 */
using System;
using System.Device.Location;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;

using CydeNo.Annotations;
using CydeNo.OneWorld;
using CydeNo.Search;
using CydeNo.DeviceAPI;
using CydeNo.UIComponents.Controls;
using CydeNo.UIProcess.Commands;
using System.Diagnostics.CodeAnalysis;
using CydeNo.DeviceAPI.NetworkInformation;
using ScbeLib;
using CydeNo.UIComponents.Helper;
using System.Windows.Data;
using CydeNo.i18n;
using CydeNo.Services.Entities.Place;

namespace CydeNo.UIProcess.Converters
{
    public class PlaceNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var searchResult = value as SearchResult;
            // A non-string parameter gives an empty key.
            var mypositionParam = (parameter as string != null) ? parameter.ToString() : string.Empty;
            var globalizedMyPosition = LocalizedResourceStrings.GetString(mypositionParam);
            if (value != null && searchResult != null)
            {
                if (searchResult.IsMyPosition && !string.IsNullOrEmpty(searchResult.Title))
                {
                    globalizedMyPosition = searchResult.Title;
                }
                else if (!string.IsNullOrEmpty(searchResult.PlaceTitle))
                {
                    globalizedMyPosition = searchResult.PlaceTitle;
                }
                else if (searchResult.Address != null)
                {
                    // Only element 0 of the formatted address is used, and its newlines become
                    // spaces so the title fits on one line.
                    globalizedMyPosition = AddressHelper.CleanupFormattedAddress(Address.GetFormattedAddress(searchResult.Address, "PlacesHeaderAddress")[0]).Replace('\n', ' ');
                }
            }
            return globalizedMyPosition;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

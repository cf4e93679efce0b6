/*
 * Maps a category id from a binding to the filter string that CategoriesHelper.Current gives for
 * it, and maps any value back to null.
 */
using Microsoft.Phone.Maps.Controls;
using CydeNo.OneWorld.Venue.Utils;
using CydeNo.Services.Entities.Place;
using CydeNo.Services.Extensions;
using static CydeNo.Services.Helper;
using CydeNo.UIComponents.Helper;
using System;
using System.Windows.Data;

namespace CydeNo.UIComponents.Venue.Converters
{
    public class IdToCategoryFilterConverter : IValueConverter
    {
        /// <summary>
        /// Unlike IdToCategoryConverter, there is no AllCategories fallback here; whatever
        /// GetCategoryFilterString returns for the id is passed to the binding.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string id = value as string;
            // A non-string value reaches GetCategoryFilterString as null.
            return CategoriesHelper.Current.GetCategoryFilterString(id);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}

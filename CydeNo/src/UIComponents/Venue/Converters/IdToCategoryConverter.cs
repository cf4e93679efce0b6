/*
 * Converts between a category id string and its Category in both directions, falling back to the
 * all-categories entry.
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
    public class IdToCategoryConverter : IValueConverter
    {
        /// <summary>
        /// A null or non-string value maps to CategoriesHelper.AllCategories rather than to null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string id = value as string;
            if (id != null)
            {
                return CategoriesHelper.Current.GetCategory(id);    
            }
            return CategoriesHelper.AllCategories;
        }

        /// <summary>
        /// Anything that is not a Category, null included, maps back to the all-categories id.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Category category = value as Category;
            if (category != null)
            {
                return category.Id;
            }
            return CategoriesHelper.AllCategories.Id;
        }
    }  
}

using System;
using System.Windows.Data;
using CydeNo.OneWorld.Venue.Dto;

namespace CydeNo.UIComponents.Venue.Converters
{
    public class SpaceToCategoryTitleConverter : IValueConverter
    {
        /// <summary>
        /// Gives the title of the space's category, or null for non-Space values and for a space
        /// whose category is unknown.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var space = value as Space;
            if (space != null)
            {
                var category = Helper.CategoriesHelper.Current.GetCategory(space);
                return category != null ? category.Title : null;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}

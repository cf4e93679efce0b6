using System;
using System.Windows.Data;
using CydeNo.OneWorld.Venue.Dto;

namespace CydeNo.UIComponents.Venue.Converters
{
    public class SpaceToCategoryTitleConverter : IValueConverter
    {
        /// <summary>
        /// Gives the title of the space's category, or null for non-Space values. GetCategory must
        /// return non-null for any Space.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var space = value as Space;
            if (space != null)
            {
                return Helper.CategoriesHelper.Current.GetCategory(space).Title;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}

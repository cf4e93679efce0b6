using System;
using System.Globalization;
using System.Windows.Data;
using CydeNo.i18n;
using CydeNo.UIProcess.ViewModels;

namespace CydeNo.UIProcess.Converters
{
    /// <summary>
    /// Provides text showing how the list is currently sorted (e.g. "by name" or "by distance").
    /// </summary>
    public class SortTextConverter : IValueConverter
    {
        /// <summary>
        /// Converts <see cref="CollectionsSortBy"/> to string representing the current sort mode.
        /// </summary>
        /// <param name="value">Current sort mode.</param>
        /// <param name="targetType">String.</param>
        /// <param name="parameter">null</param>
        /// <param name="culture">culture</param>
        /// <returns>
        /// The text representing the currently applied sort, empty string otherwise.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is CollectionsSortBy)
            {
                // Enum values without a case fall through to an empty string.
                switch ((CollectionsSortBy)value)
                {
                    case CollectionsSortBy.Name:
                        return AppResources.SORT_TYPE_NAME;
                    case CollectionsSortBy.Distance:
                        return AppResources.SORT_TYPE_DISTANCE;
                    case CollectionsSortBy.Category:
                        return AppResources.SORT_TYPE_CATEGORY;
                    case CollectionsSortBy.City:
                        return AppResources.SORT_TYPE_CITY;
                    case CollectionsSortBy.LastCollected:
                        // The last-collected sort is labelled with the date text.
                        return AppResources.SORT_TYPE_DATE;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        /// <param name="value">Ignored.</param>
        /// <param name="targetType">Ignored.</param>
        /// <param name="parameter">Ignored.</param>
        /// <param name="culture">Ignored.</param>
        /// <returns>null</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

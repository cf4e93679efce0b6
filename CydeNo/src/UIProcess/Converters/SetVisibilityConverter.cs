/*
 * Maps a bound value to Visible when it carries displayable content and to Collapsed otherwise.
 * Convert tries a fixed series of type checks in order, and the first one that finds content
 * returns Visible. Null values, types that are not listed and empty values fall through to
 * Collapsed.
 */
using System;
using System.Collections.Generic;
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
using System.Windows.Data;
using CydeNo.i18n;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents.Helper;

namespace CydeNo.UIProcess.Converters
{
    /// <summary>
    /// Converter to set visibility based on a value.
    /// </summary>
    public class SetVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>
        /// A converted value.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                // && binds tighter than ||, so each type test pairs only with its own condition.
                // False, zero, negative numbers and empty strings fail here. Other numeric types
                // such as long or float are not listed and end up Collapsed.
                if (value is bool && (bool)value
                    || value is int && (int)value > 0
                    || value is double && (double)value > 0
                    || value is string && !string.IsNullOrEmpty((string)value))
                {
                    return Visibility.Visible;
                }

                // IEnumerable<object> matches only sequences of reference-type elements, so a
                // List<int> skips this test. The sequence is passed through ToObservable and its
                // Count is tested.
                var list = value as IEnumerable<object>;
                if (list != null && list.ToObservable().Count > 0)
                {
                    return Visibility.Visible;
                }

                // An address counts only when its formatted text is present, not when other fields
                // are set.
                var address = value as Address;
                if (address != null && !string.IsNullOrEmpty(address.AddressFormatted))
                {
                    return Visibility.Visible;
                }

                var item = value as ExtendedContentItem;
                if (item != null && !string.IsNullOrEmpty(item.Text))
                {
                    return Visibility.Visible;
                }

                // Only this exact closed generic type reaches the Items length test.
                var collection = value as PaginableCollection<EditorialContent>;
                if (collection != null && collection.Items.Length > 0)
                {
                    return Visibility.Visible;
                }

                var editorial = value as EditorialContent;
                if (editorial != null && !string.IsNullOrEmpty(editorial.Description))
                {
                    return Visibility.Visible;
                }

                var link = value as Link;
                if (link != null && !string.IsNullOrEmpty(link.Href))
                {
                    return Visibility.Visible;
                }

                // Ratings need a positive Count to be shown.
                if (value is Ratings && ((Ratings)value).Count > 0)
                {
                    return Visibility.Visible;
                }
            }

            // Null and every unmatched case end here.
            return Visibility.Collapsed;
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>
        /// This method is not used, always returns null.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

/*
 * Shows an element when the bound sequence of traffic info has any items and hides it otherwise;
 * the parameter "reversed" flips the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Drive.Common.Entities;
using Nokia.CALTATO;
using System.Windows.Data;

namespace Drive.Converters
{
    public class TrafficPatternToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool hasValue = false;
            // Null or a value of another type counts as empty, giving Collapsed, or Visible when
            // reversed.
            var collection = value as IEnumerable<TrafficInfo>;

            if (collection != null)
            {
                // Any() stops at the first item, so a lazy sequence is not fully enumerated.
                hasValue = collection.Any();
            }

            var param = parameter as string;

            bool reversed = !String.IsNullOrEmpty(param) && (param == "reversed");

            return hasValue ^ reversed ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException("Drive.Converters.ObjectToVisibilityConverter.ConvertBack");
        }
    }
}

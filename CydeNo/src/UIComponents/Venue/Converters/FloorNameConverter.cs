/*
 * Formats a floor value into the localized VENUE_FLOOR text, prefixing it with the Unicode
 * left-to-right mark U+200E so the value keeps left-to-right direction in bidirectional text; a
 * null value yields just the mark.
 */
using System;
using System.Windows;
using System.Windows.Data;
using CydeNo.Extensions;
using CydeNo.i18n;
using CydeNo.Services;

namespace CydeNo.UIComponents.Venue.Converters
{
    public class FloorNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var formatTemplate = AppResources.VENUE_FLOOR;
			return string.Format(formatTemplate, "\u200E" + value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}

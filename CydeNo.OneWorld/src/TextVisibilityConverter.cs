/*
 * Maps a binding value to Visible when it is a non-empty string and to Collapsed otherwise, so
 * null and non-string values also collapse. ConvertBack returns null, and the class is marked
 * obsolete.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CydeNo.OneWorld
{
    [Obsolete("Do not use. This class will be removed in the next release")]
    public class TextVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!String.IsNullOrEmpty(value as string))
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;


        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

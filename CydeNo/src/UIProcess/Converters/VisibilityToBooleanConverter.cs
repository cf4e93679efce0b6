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
using System.Windows.Data;
using CydeNo.i18n;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents.Helper;

namespace CydeNo.UIProcess.Converters
{
    /// <summary>
    /// Converter to set boolean based on a visibility property.
    /// </summary>
    public class VisibilityToBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="invertParameter">Boolean specifying whether to invert the converted value.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>
        /// A converted boolean value.
        /// </returns>
        public object Convert(object value, Type targetType, object invertParameter, CultureInfo culture)
        {
            // Defaults to no inversion. Only a boxed bool inverts; a string such as "True" given
            // as a XAML ConverterParameter is ignored.
            var invert = false;

            if (invertParameter is bool)
            {
                invert = (bool)invertParameter;
            }

            // Any value that is not a Visibility counts as Collapsed, giving false, or true when
            // inverted.
            var visibility = value is Visibility ? (Visibility)value : Visibility.Collapsed;

            var returnValue = visibility == Visibility.Visible;

            if (invert)
            {
                returnValue = !returnValue;
            }

            return returnValue;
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

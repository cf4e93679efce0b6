using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CydeNo.UIProcess.Converters
{
    /// <summary>
    /// Converts <see cref="Boolean"/> value to <see cref="Thickness"/>.
    /// </summary>
    public class PanAndScanMarginConverter : IValueConverter
    {
        /// <summary>
        /// Converts <see cref="Boolean" /> value to <see cref="Thickness" />.
        /// </summary>
        /// <param name="value">If the actual value is true, the conversion result will have a top margin of 16 pixels and a bottom margin of 7 pixels. Default margin is 0.</param>
        /// <param name="targetType">Thickness</param>
        /// <param name="parameter">null</param>
        /// <param name="culture">culture</param>
        /// <returns>
        /// The <see cref="Thickness" />.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a true bool, including null, yields a zero margin.
            return value is bool && (bool)value
                ? new Thickness(0, 16, 0, 7)
                : new Thickness();
        }

        /// <summary>
        /// Not supported
        /// </summary>
        /// <param name="value">Ignored.</param>
        /// <param name="targetType">Thickness</param>
        /// <param name="parameter">null</param>
        /// <param name="culture">culture</param>
        /// <returns>false</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns false rather than a Thickness, so two-way bindings never get a usable value
            // back.
            return false;
        }
    }
}

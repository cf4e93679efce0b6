/*
 * Formats the bound value with the converter's Expression; for example, "{0} km" with 5 gives "5
 * km".
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Drive.Converters
{
    /// <summary>
    /// Deriving from DependencyObject makes Expression a dependency property, settable in XAML or
    /// by binding.
    /// </summary>
    public class StringFormatConverter : DependencyObject, IValueConverter
    {
        #region Dependency Properties

        /// <summary>
        /// The default is an empty string, which formats every value to empty text.
        /// </summary>
        public static readonly DependencyProperty ExpressionProperty =
             DependencyProperty.Register("Expression", typeof(string), typeof(StringFormatConverter),
                new PropertyMetadata(string.Empty));

        #endregion

        public string Expression
        {
            get { return (string)GetValue(ExpressionProperty); }
            set { SetValue(ExpressionProperty, value); }
        }

        #region ConverterMethods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Format(Expression, value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}

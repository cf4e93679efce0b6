/*
 * Converts any bound value to whether the compass should show: true only when a map was supplied
 * and that map is not north-up; ConvertBack always yields null.
 */
using System;
using System.Windows.Data;

namespace CydeNo.OneWorld
{
    internal class CompassIsVisibleConverter : IValueConverter
    {
        private readonly Map map;

        public CompassIsVisibleConverter(Map map)
        {
            this.map = map;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return map != null && !map.IsNorthUp;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}

/*
 * One-way data-binding converter that passes the bound value to RoadNameHelper.ConvertRoadName as
 * a string. A non-string value therefore arrives there as null, and ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Drive.Utils;

namespace Drive.Converters
{
    public class RoadNameConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return RoadNameHelper.ConvertRoadName(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("Drive.Converters.RoadNameConverter.ConvertBack");
        }

        #endregion
    }
}

/*
 * Maps a loading state onto the header control's state for data binding: Loading and Ready map to
 * their namesakes, everything else to Empty.
 */
using System.Windows.Data;
using System;
using CydeNo.OneWorld.Venue.Controls;
using CydeNo.UIComponents.ExpCompHeaders;

namespace CydeNo.UIComponents.Venue.Converters
{
    public class LoadingToHeaderStateConverter : IValueConverter
    {
        /// <summary>
        /// Null, non-LoadingState values and any other LoadingState member all fall through to
        /// Empty.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is LoadingState)
            {
                var loadingState = (LoadingState)value;
                switch (loadingState)
                {
                    case LoadingState.Loading:
                        return ExpCompHeaderControl.HeaderState.Loading;
                    case LoadingState.Ready:
                        return ExpCompHeaderControl.HeaderState.Ready;
                    default:
                        break;
                }
            }
            return ExpCompHeaderControl.HeaderState.Empty;
        }

        /// <summary>
        /// Back conversion is not supported and yields null instead of throwing.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}

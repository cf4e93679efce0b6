using Microsoft.Phone.Maps.Toolkit;
using CydeNo.Extensions;
using CydeNo.OneWorld;
using CydeNo.Services;
using CydeNo.UIComponents;
using System;
using System.Device.Location;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CydeNo.UIProcess.Converters
{
    /// <summary>
    /// The info bubble visibility resolver implementation.
    /// </summary>
    public class InfoBubbleVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Converts value to boolean value represeting the visibility or collapse
        /// of info bubble based in current map state.
        /// </summary>
        /// <param name="value">
        /// Value assigned to bubble visibility.
        /// </param>
        /// <param name="targetType">
        /// Destination type.
        /// </param>
        /// <param name="parameter">
        /// InfoBubble instance.
        /// </param>
        /// <param name="culture">
        /// Culture info.
        /// </param>
        /// <returns>
        /// Visibility value.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Without an InfoBubble as the converter parameter there is nothing to place, so the
            // bubble stays collapsed.
            if (!(parameter is InfoBubble))
            {
                return Visibility.Collapsed;
            }

            CydeNo.UIComponents.MapControl mapControl = MapService.Current.MapControl;

            // When map state cannot be checked, the bubble's own Visibility is kept rather than
            // overridden.
            if (mapControl == null)
            {
                return ((InfoBubble)parameter).Visibility;
            }

            ManagedMapExtension extension = (ManagedMapExtension)mapControl.GetExtension();

            if (extension == null)
            {
                return ((InfoBubble)parameter).Visibility;
            }

            // The coordinate check applies only in the Map view type. In other views the bubble
            // keeps its own Visibility.
            if (extension.ViewType != ManagedViewType.Map)
            {
                return ((InfoBubble)parameter).Visibility;
            }

            if (((InfoBubble)parameter).Location == null)
            {
                return ((InfoBubble)parameter).Visibility;
            }

            // In the map view the bubble is shown only when the extension accepts its location as
            // valid coordinates. The bound value is ignored.
            return extension.HasValidGeoCoordinates(((InfoBubble)parameter).Location)
                ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Converts value back to destination type.
        /// </summary>
        /// <param name="value">Value to be converted back.</param>
        /// <param name="targetType">Destination type.</param>
        /// <param name="parameter">Extra parameter.</param>
        /// <param name="culture">Culture info.</param>
        /// <returns>Null.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The binding is one-way only, so nothing is converted back.
            return null;
        }

        #endregion
    }
}

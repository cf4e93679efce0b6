/*
 * Turns a list of floors into view models for every floor in the venue layer's building
 * collection, enabling only floors that appear in the list and styling each with theme brushes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using CydeNo.Extensions;
using CydeNo.OneWorld.Venue.Dto;
using CydeNo.OneWorld.Venue.Utils.Trace;
using CydeNo.Services;
using CydeNo.UIProcess.ViewModels;
using CydeNo.i18n;
using System.Windows.Media;

namespace CydeNo.UIComponents.Venue.Converters
{
    public class FacilityFloorsToItemsSourceConverter : IValueConverter
    {
        /// <summary>
        /// Output order follows FloorsSource.Items, not the input list, and membership uses
        /// List.Contains, so Floor equality decides. Example: source floors 0, 1, 2 with value
        /// holding floor 1 gives three items, only floor 1 enabled with the accent brush and white
        /// text. If value is not a List&lt;Floor&gt; or there is no floors source, value is
        /// returned unchanged.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var floors = value as List<Floor>;
            if (floors != null)
            {
                var source = MapService.Current.MapControl.Layers.VenueLayer.BuildingCollection.FloorsSource;
                if (source != null)
                {
                    var template = AppResources.FLOOR_NAME_TEMPLATE;
                    var brush = (SolidColorBrush)Application.Current.Resources["PhoneAccentBrush"];
                    var outlineBrush = (SolidColorBrush)Application.Current.Resources["PhoneChromeBrush"];
                    var foreground = new SolidColorBrush(Colors.White);
                    var disabledForground = (SolidColorBrush)Application.Current.Resources["PhoneDisabledBrush"];
                    var names = new List<FloorViewModel>();
                    foreach (var floor in source.Items)
                    {
                        var target = new FloorViewModel() { Name = string.Format(template, floor.Name), FloorIndex = floor.Index };
                        if (floors.Contains(floor))
                        {
                            target.IsEnable = true;
                            target.Brush = brush;
                            target.Foreground = foreground;                            
                        }
                        else
                        {
                            target.IsEnable = false;
                            target.Brush = outlineBrush;
                            target.Foreground = disabledForground;
                        }
                        names.Add(target);
                    }
                    return names;
                }
            }
            return value;
        }

        /// <summary>
        /// Only one-way bindings are supported; converting back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}

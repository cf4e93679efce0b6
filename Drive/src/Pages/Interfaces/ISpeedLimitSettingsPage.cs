/*
 * Write-only view contract for speed-warning settings. The caller sets two sliders, high and low,
 * each with a value, a maximum, a title and a value format, plus the enabled and audio flags. It
 * listens for the two toggle clicks and for slider changes.
 */
using System;
using System.Windows;
using Drive.FrameworkExtensions;

namespace Drive.Pages.Interfaces
{
    public interface ISpeedLimitSettingsPage : IPage
    {
        /// <summary>
        /// Setters only, so the presenter cannot read slider values back and must take them from
        /// the change events.
        /// </summary>
        double HighSpeed { set; }
        double HighSpeedMaximum { set; }
        string HighSpeedTitle { set; }
        string HighSpeedValueFormat { set; }
        double LowSpeed { set; }
        double LowSpeedMaximum { set; }
        string LowSpeedTitle { set; }
        string LowSpeedValueFormat { set; }
        bool SpeedWarnerEnabled { set; }
        bool AudioEnabled { set; }

        event EventHandler<RoutedEventArgs> EnabledItemClick;
        event RoutedEventHandler AudioEnabledItemClick;
        /// <summary>
        /// Slider events carry the old and new double values through
        /// RoutedPropertyChangedEventArgs.
        /// </summary>
        event EventHandler<RoutedPropertyChangedEventArgs<double>> LowSpeedSliderValueChange;
        event EventHandler<RoutedPropertyChangedEventArgs<double>> HighSpeedSliderValueChange;
    }
}

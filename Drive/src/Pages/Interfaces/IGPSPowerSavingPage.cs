namespace Drive.Pages.Interfaces
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Drive.Controls;
    using Drive.FrameworkExtensions;
    using Drive.Model.Interfaces;

    /// <summary>
    /// Interface for GPS Power Saving Page 
    /// </summary>
    public interface IGPSPowerSavingPage : IPage
    {
        /// <summary>
        /// Occurs when GPS Power Saving ListPickerItem is clicked
        /// </summary>
        event EventHandler<RoutedEventArgs> GPSPowerSavingItemClick;

        /// <summary>
        /// Gets the scrollable container
        /// </summary>
        ScrollableContainer PageScrollableContainer { get; }

        /// <summary>
        /// Sets the subtitle text for the on and off state of power saving switch.
        /// For example: ON-Favor battery life, OFF-Favor accuracy
        /// </summary>
        string GPSPowerSavingSwitchSubtitle { set; }
        
        /// <summary>
        /// Sets the text describing the option for the users to enable GPS power saving mode, which will improve the battery life on devices that are not charging.
        /// </summary>
        string PageExplanationText { set; }

        /// <summary>
        /// Gets and sets the value for the GPS Power Saving switch
        /// </summary>
        bool? GPSPowerSavingItemValue { get; set; }
    }
}

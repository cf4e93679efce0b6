namespace Drive.Pages.Interfaces
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using Drive.Entities;
    using Drive.FrameworkExtensions;
    using Microsoft.Phone.Controls;

    /// <summary>
    /// CommuteEditTime page is to manage details of assisted commutes
    /// </summary>
    public interface ICommuteEditTimePage : IPage
    {
        /// <summary>
        /// Occurs when To time picker tapped
        /// </summary>
        event EventHandler<System.Windows.Input.GestureEventArgs> TimeToPickerTapped;

        /// <summary>
        /// Occurs when Back time picker tapped
        /// </summary>
        event EventHandler<System.Windows.Input.GestureEventArgs> TimeBackPickerTapped;

        /// <summary>
        /// Occurs when time for To is changed
        /// </summary>
        event EventHandler<DateTimeValueChangedEventArgs> TimeToValueChanged;

        /// <summary>
        /// Occurs when time for Back is changed
        /// </summary>
        event EventHandler<DateTimeValueChangedEventArgs> TimeBackValueChanged;

        /// <summary>
        /// Occurs when the goingback check box gets checked/unchecked
        /// </summary>
        event RoutedEventHandler GoingBackCheckBoxClick;
        /// <summary>
        /// Gets or sets the state of the goingback check box
        /// </summary>
        bool GoingBackCheckBoxChecked 
        { 
            // Reading this returns the checkbox's current state, so the presenter can tell whether
            // a return trip is requested.
            get; 
            // Setting this is meant to reflect the stored commute. Whether it also raises
            // GoingBackCheckBoxClick depends on the implementation.
            set; 
        }

        /// <summary>
        /// Updates ItemToDate and ItemBackDate
        /// </summary>
        /// <param name="commuteEditInfo">The commute edit info of st.</param>
        void UpdateItems(CommuteEditInfo commuteEditInfo);
    }
}

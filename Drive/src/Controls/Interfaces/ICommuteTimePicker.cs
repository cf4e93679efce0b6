using System;
using System.Windows.Media;
using Microsoft.Phone.Controls;

namespace Drive.Controls.Interfaces
{
    /// <summary>
    /// Interface for CommuteTimePicker control
    /// </summary>
    public interface ICommuteTimePicker
    {
        /// <summary>
        /// Raised when the picked value changes.
        /// </summary>
        event EventHandler<DateTimeValueChangedEventArgs> ValueChanged;

        /// <summary>
        /// URI of the picker page
        /// </summary>
        Uri PickerPageUri { set; }

        /// <summary>
        /// Small image for the overlay
        /// </summary>
        ImageSource ImageSource { get; set; }

        /// <summary>
        /// Value that is displayed as a string.
        /// </summary>
        string ShownValue { get; set; }
    }
}

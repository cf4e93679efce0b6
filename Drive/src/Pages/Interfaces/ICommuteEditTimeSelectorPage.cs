namespace Drive.Pages.Interfaces
{
    using System;
    using Drive.Controls;
    using Drive.FrameworkExtensions;
    using Microsoft.Phone.Controls.Primitives;

    /// <summary>
    /// CommuteEditTimeSelector page interface
    /// </summary>
    public interface ICommuteEditTimeSelectorPage : IPage, IDateTimePickerPage
    {
        /// <summary>
        /// Occurs when cancel button is pressed.
        /// </summary>
        event EventHandler CancelButtonClick;

        /// <summary>
        /// Occurs when ok button is pressed.
        /// </summary>
        event EventHandler OkButtonClick;

        /// <summary>
        /// Occurs when selected time changed after OnAttacehd and OnDetached
        /// </summary>
        event EventHandler<SeletedTimeEventArgs> SelectedTimeChanged;

        /// <summary>
        /// Gets a value indicating whether or not ampm buttons are visible.
        /// </summary>
        bool IsAmPmVisible { get; }

        /// <summary>
        /// Gets or sets hours part of selected time
        /// </summary>
        string Hours { get; set; }

        /// <summary>
        /// Gets or sets minutes part of selected time
        /// </summary>
        string Minutes { get; set; }

        /// <summary>
        /// Gets or sets AM/PM button string
        /// </summary>
        string AmPm { get; set; }

        /// <summary>
        /// Adds buttons to UI
        /// </summary>
        /// <param name="selector">The time selector button which is added to UI.</param>
        void AddSelector(CommuteTimeSelector selector);

        /// <summary>
        /// Removes buttons from UI
        /// </summary>
        /// <param name="selector">The time selector button to remove.</param>
        void RemoveSelector(CommuteTimeSelector selector);       
    }
}

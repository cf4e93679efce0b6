namespace Drive.Controls.Interfaces
{
    using System;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// Interface for simple image button control.
    /// </summary>
    public interface ISimpleImageButton
    {
        /// <summary>
        /// Event for tap.
        /// </summary>
        event EventHandler<GestureEventArgs> Tap;

        /// <summary>
        /// Gets or sets the image source.
        /// </summary>
        ImageSource ImageSource { get; set; }

        /// <summary>
        /// Gets or sets the mode.
        /// </summary>
        bool IsDayMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the button should be enabled.
        /// </summary>
        bool IsEnabled { get; set; }
    }
}

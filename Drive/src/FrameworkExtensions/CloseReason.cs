namespace Drive.FrameworkExtensions
{
    /// <summary>
    /// Tells the dialog's owner why the dialog closed, so each case can run its own follow-up
    /// action.
    /// </summary>
    public enum CloseReason
    {
        /// <summary>
        /// The first dialog button was pressed.
        /// </summary>
        FirstButton,
        /// <summary>
        /// The name one-button dialogs use for their (first) button.
        /// </summary>
        CloseButton = FirstButton,
        /// <summary>
        /// The second dialog button was pressed.
        /// </summary>
        SecondButton,
        /// <summary>
        /// The auto-close timer ran out before the user answered.
        /// </summary>
        Timeout,
        /// <summary>
        /// Closed from code; this is the default value of IDialog.Close.
        /// </summary>
        Programmatic,
        /// <summary>
        /// The hardware Back key dismissed the dialog.
        /// </summary>
        BackKey
    }
}

namespace Drive.FrameworkExtensions
{
    /// <summary>
    /// Interface for the Dialog class.
    /// </summary>
    public interface IDialog
    {
        /// <summary>
        /// Determines if the dialog is currently open.
        /// </summary>
        /// <returns>True if the dialog is open, otherwise false.</returns>
        bool IsOpen();

        /// <summary>
        /// Closes the dialog.
        /// </summary>
        /// <param name="closeReason">The reason that the dialog is closed.</param>
        void Close(CloseReason closeReason = CloseReason.Programmatic);
    }
}

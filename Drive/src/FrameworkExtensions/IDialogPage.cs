namespace Drive.FrameworkExtensions
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Used by a Dialog class to get any required information and functionality from a page.
    /// </summary>
    public interface IDialogPage
    {
        /// <summary>
        /// Gets the dialog container.
        /// </summary>
        Grid DialogContainer{ get; }
    }
}

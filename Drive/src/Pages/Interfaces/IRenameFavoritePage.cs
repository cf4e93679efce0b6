namespace Drive.Pages.Interfaces
{
    using System.Windows.Controls;
    using Drive.FrameworkExtensions;
    using Microsoft.Phone.Shell;

    /// <summary>
    /// Rename favorite page view. The presenter passes in the application bar through Setup and can
    /// enable or disable its buttons as NameTextChanged reports edits. CloseSoftwareKeyboard hides
    /// the keyboard before the page moves on.
    /// </summary>
    public interface IRenameFavoritePage : IPage
    {
        /// <summary>
        /// Event which is triggered when the text in the name text box is changed.
        /// </summary>
        event TextChangedEventHandler NameTextChanged;

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        string NameText { get; set; }

        /// <summary>
        /// Setups the page
        /// </summary>
        void Setup(ApplicationBar applicationBar);

        /// <summary>
        /// Closes the software keyboard
        /// </summary>
        void CloseSoftwareKeyboard();
    }
}

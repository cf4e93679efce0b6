namespace Drive.Pages.Interfaces
{
    using System.Windows;

    /// <summary>
    /// Interface for MyCarLocationSharePage.
    /// </summary>
    public interface IMyCarLocationSharePage
    {
        /// <summary>
        /// Occurs when the email transfer button is clicked.
        /// </summary>
        event RoutedEventHandler ViaEmailClick;

        /// <summary>
        /// Occurs when the sms transfer button is clicked.
        /// </summary>
        event RoutedEventHandler ViaSmsClick;

    }
}

namespace Drive.Pages.Interfaces
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using Drive.Entities;
    using Drive.FrameworkExtensions;

    /// <summary>
    /// Interface for MyCarLocationDetailsPage.
    /// </summary>
    public interface IMyCarLocationDetailsPage : IPage
    {
        /// <summary>
        /// Gets the car note.
        /// </summary>
        string CarNote { get; }

        /// <summary>
        /// Occurs when the car note lost focus.
        /// </summary>
        event RoutedEventHandler CarNoteLostFocus;

        /// <summary>
        /// Occurs when the car note gets focus.
        /// </summary>
        event RoutedEventHandler CarNoteGotFocus;

        /// <summary>
        /// Occurs when the car note clear button is clicked.
        /// </summary>
        event RoutedEventHandler CarNoteClearButtonClicked;

        /// <summary>
        /// Shows the given bitmap as the photo of the parked car.
        /// </summary>
        void SetCarImage(BitmapImage img);        
        /// <summary>
        /// Removes the car photo. HasCarImage then returns false.
        /// </summary>
        void ClearCarImage();
        /// <summary>
        /// Returns true while a car photo is shown.
        /// </summary>
        bool HasCarImage();

        /// <summary>
        /// Occurs when the car image was tapped
        /// </summary>
        event EventHandler<GestureEventArgs> CarImageOnTap;

        /// <summary>
        /// Occurs when the car image clear button clicked
        /// </summary>
        event RoutedEventHandler CarImageClearButtonClicked;

        /// <summary>
        /// Setter of the model.
        /// </summary>
        MyCarLocationModel Model { set; }
    }
}

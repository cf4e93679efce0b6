using Drive.Entities;
using Drive.FrameworkExtensions;
using Drive.Pages.Interfaces;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Drive.Pages
{
    /// <summary>
    /// The parked car's address, a note and a photo; tapping the photo (or its place) takes or shows it.
    /// </summary>
    public partial class MyCarLocationDetailsPage : ApplicationPage, IMyCarLocationDetailsPage
    {
        public event RoutedEventHandler CarNoteLostFocus
        {
            add { CarNoteTextBox.LostFocus += value; }
            remove { CarNoteTextBox.LostFocus -= value; }
        }

        public event RoutedEventHandler CarNoteGotFocus
        {
            add { CarNoteTextBox.GotFocus += value; }
            remove { CarNoteTextBox.GotFocus -= value; }
        }

        public event RoutedEventHandler CarNoteClearButtonClicked
        {
            add { CarNoteClearButton.Click += value; }
            remove { CarNoteClearButton.Click -= value; }
        }

        public event EventHandler<GestureEventArgs> CarImageOnTap
        {
            add { CarImage.Tap += value; NoCarImageText.Tap += value; }
            remove { CarImage.Tap -= value; NoCarImageText.Tap -= value; }
        }

        public event RoutedEventHandler CarImageClearButtonClicked
        {
            add { CarImageClearButton.Click += value; }
            remove { CarImageClearButton.Click -= value; }
        }

        public string CarNote
        {
            get { return CarNoteTextBox.Text; }
        }

        public MyCarLocationModel Model
        {
            set { DataContext = value; }
        }

        public MyCarLocationDetailsPage()
        {
            InitializeComponent();
        }

        public void SetCarImage(BitmapImage img)
        {
            CarImage.Source = img;
            ShowImage(img != null);
        }

        public void ClearCarImage()
        {
            CarImage.Source = null;
            ShowImage(false);
        }

        public bool HasCarImage()
        {
            return CarImage.Source != null;
        }

        private void ShowImage(bool hasImage)
        {
            NoCarImageText.Visibility = hasImage ? Visibility.Collapsed : Visibility.Visible;
            CarImageClearButton.Visibility = hasImage ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}

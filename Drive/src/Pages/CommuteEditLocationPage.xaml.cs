/*
 * Code-behind for the page that edits one commute location. It forwards the OK and location button
 * clicks and the name box key-ups to subscribers, and wraps the name text and the location
 * button's enabled state as properties. UpdateItems switches between two states. With no
 * destination the page shows a "looking for location" state and OK is off. With a destination it
 * shows the address texts, the custom name and a start, end or current-position icon.
 */
using Drive.Entities;
using Drive.FrameworkExtensions;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Drive.Pages
{
    public partial class CommuteEditLocationPage : ApplicationPage, Interfaces.ICommuteEditLocationPage
    {
        private const string CURRENT_POSITION_IMAGE_URI = "MyRoute/create_commute_myposition.png";
        private const string START_POSITION_IMAGE_URI = "MyRoute/create_commute_startflag.png";
        private const string END_POSITION_IMAGE_URI = "MyRoute/create_commute_destflag.png";

        /// <summary>
        /// Raised from OnNameTextBoxKeyUp with the page, not the text box, as sender.
        /// </summary>
        public event EventHandler<KeyEventArgs> NameTextBoxKeyUp;

        public event RoutedEventHandler OkButtonClick
        {
            add { OkButton.Click += value; }
            remove { OkButton.Click -= value; }
        }

        public event RoutedEventHandler LocationButtonClick
        {
            add { LocationButton.Click += value; }
            remove { LocationButton.Click -= value; }
        }

        public string NameText
        {
            get { return NameTextBox.Text; }
            set { NameTextBox.Text = value; }
        }

        public bool LocationButtonEnabled
        {
            get { return LocationButton.IsEnabled; }
            set { LocationButton.IsEnabled = value; }
        }

        /// <summary>
        /// Set only when UpdateItems gets a non-null destination, and read by SetupNormalUI, which
        /// is why it is assigned before that call.
        /// </summary>
        private Destination currentDestination;

        public CommuteEditLocationPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Disabling the text box takes focus away from it, and re-enabling it at once leaves it
        /// editable again.
        /// </summary>
        public void CloseSoftwareKeyboard()
        {
            NameTextBox.IsEnabled = false;
            NameTextBox.IsEnabled = true;
        }

        /// <summary>
        /// A null destination leaves currentDestination and the name text as they were. For
        /// example, a destination with isStartPoint false and isCurrentPosition false shows the end
        /// flag, while a null destination always shows the current-position icon whatever the
        /// flags.
        /// </summary>
        public void UpdateItems(Destination destination, bool isStartPoint, bool isCurrentPosition = false)
        {
            string imageSrc;
            var hasDestination = false;
            if (destination != null)
            {
                hasDestination = true;
                currentDestination = destination;
                SetupNormalUI();
                UpdateTexts(destination);
            }

            if (hasDestination && isStartPoint == true)
            {
                // isCurrentPosition takes precedence over the start or end flag icon.
                imageSrc = isCurrentPosition ? CURRENT_POSITION_IMAGE_URI : START_POSITION_IMAGE_URI;
            }
            else if (hasDestination && isStartPoint == false)
            {
                imageSrc = isCurrentPosition ? CURRENT_POSITION_IMAGE_URI : END_POSITION_IMAGE_URI;
            }
            else
            {
                SetupLookingForLocation();
                imageSrc = CURRENT_POSITION_IMAGE_URI;
            }
            CommuteLocationButtonImage.Source = FwUtils.GetBitmapImage(imageSrc);
        }

        private void OnNameTextBoxKeyUp(object sender, KeyEventArgs e)
        {
            if (NameTextBoxKeyUp != null)
                NameTextBoxKeyUp(this, e);
        }

        private void SetupLookingForLocation()
        {
            CommuteLocationButtonTextContainer.Visibility = Visibility.Collapsed;
            CommuteLocationButtonLookingForLocation.Visibility = Visibility.Visible;
            // OK stays unavailable until a destination arrives through UpdateItems.
            OkButton.IsEnabled = false;
        }

        private void SetupNormalUI()
        {
            // Each call overwrites the name box, so text typed earlier is replaced, and a blank or
            // whitespace-only custom title clears it.
            NameText = !string.IsNullOrWhiteSpace(currentDestination.CustomTitle) ? currentDestination.CustomTitle : "";
            CommuteLocationButtonTextContainer.Visibility = Visibility.Visible;
            CommuteLocationButtonLookingForLocation.Visibility = Visibility.Collapsed;
            OkButton.IsEnabled = true;
        }

        private void UpdateTexts(Destination destination)
        {
            CommuteLocationButtonTitle.Text = destination.AddressTitle;
            CommuteLocationButtonSubtitle.Text = destination.AddressSubTitle;
        }
    }
}

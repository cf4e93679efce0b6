namespace Drive.Pages
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    using Controls;
    using FrameworkExtensions;
    using Interfaces;
    using Utils;

    /// <summary>
    /// Represents an settings page.
    /// </summary>
    public partial class SettingsPage : ApplicationPage, ISettingsPage
    {
        #region Public event

        /// <summary>
        /// Occurs when SpeedLimitItem is clicked.
        /// </summary>
        public event RoutedEventHandler SpeedLimitItemClick
        {
            // Each event forwards its handlers straight to the item's Click, so the page keeps no
            // list of its own. Removal only works when the same delegate instance is passed.
            // Subscribing before InitializeComponent has run would hit a null field.
            add { SpeedLimitItem.Click += value; }
            remove { SpeedLimitItem.Click -= value; }
        }

        /// <summary>
        /// Occurs when VoiceItem is clicked.
        /// </summary>
        public event RoutedEventHandler VoiceItemClick
        {
            add { VoiceItem.Click += value; }
            remove { VoiceItem.Click -= value; }
        }

        /// <summary>
        /// Occurs when UnitsItem is clicked.
        /// </summary>
        public event RoutedEventHandler UnitsItemClick
        {
            add { UnitsItem.Click += value; }
            remove { UnitsItem.Click -= value; }
        }

        /// <summary>
        /// Occurs when RouteSettingsItem is clicked.
        /// </summary>
        public event RoutedEventHandler RouteSettingsItemClick
        {
            add { RouteSettingsItem.Click += value; }
            remove { RouteSettingsItem.Click -= value; }
        }

        /// <summary>
        /// Occurs when MapOptionsItem is clicked.
        /// </summary>
        public event RoutedEventHandler MapOptionsItemClick
        {
            add { MapOptionsItem.Click += value; }
            remove { MapOptionsItem.Click -= value; }
        }

        /// <summary>
        /// Occurs when ClearHistoryItem is clicked.
        /// </summary>
        public event RoutedEventHandler ClearHistoryItemClick
        {
            add { ClearHistoryItem.Click += value; }
            remove { ClearHistoryItem.Click -= value; }
        }

        /// <summary>
        /// Occurs when GPSPowerSavingItem is clicked.
        /// </summary>
        public event RoutedEventHandler GPSPowerSavingItemClick
        {
            add { GPSPowerSavingItem.Click += value; }
            remove { GPSPowerSavingItem.Click -= value; }
        }

        /// <summary>
        /// Occurs when MyRouteItem is clicked.
        /// </summary>
        public event RoutedEventHandler MyRouteItemClick
        {
            add { MyRouteItem.Click += value; }
            remove { MyRouteItem.Click -= value; }
        }

        /// <summary>
        /// Occurs when NavigationLicenseItem is clicked.
        /// </summary>
        public event RoutedEventHandler NavigationLicenseItemClick
        {
            add { NavigationLicenseItem.Click += value; }
            remove { NavigationLicenseItem.Click -= value; }
        }

        /// <summary>
        /// Occurs when OnlineCheckBox is clicked.
        /// </summary>
        public event RoutedEventHandler OnlineItemClick
        {
            // The public name OnlineItemClick maps to the control named OnlineCheckBox, so a
            // search for one name will not find the other.
            add { OnlineCheckBox.Click += value; }
            remove { OnlineCheckBox.Click -= value; }
        }

        /// <summary>
        /// Occurs when LocationItem is clicked.
        /// </summary>
        public event RoutedEventHandler LocationItemClick
        {
            add { LocationItem.Click += value; }
            remove { LocationItem.Click -= value; }
        }

        #endregion

        #region ISettingsPage implementation

        /// <summary>
        /// Gets page scrollable container.
        /// </summary>
        public ScrollableContainer PageScrollableContainer
        {
            // This exposes the XAML-named container itself, so callers scroll the same instance
            // that holds all the items.
            get { return ScrollableContainer; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsPage" /> class.
        /// </summary>
        public SettingsPage()
        {
            // This must run before anything touches the named items or events. Every x:Name field
            // is null until it has loaded the XAML.
            InitializeComponent();
        }

        #endregion
        #region ISettingsPage implementation

        /// <summary>
        ///     Set Speed Limit Item
        /// </summary>
        /// <param name="subtitle">
        ///     Subtitle
        /// </param>
        public void SetSpeedLimitItem(string subtitle)
        {
            SpeedLimitItem.SubTitle = subtitle;
        }

        /// <summary>
        ///     Set Voice Item
        /// </summary>
        /// <param name="subtitle">
        ///     Description text
        /// </param>
        public void SetVoiceItem(string subtitle)
        {
            VoiceItem.SubTitle = subtitle;
        }

        /// <summary>
        ///     Set Units Item
        /// </summary>
        /// <param name="subtitle">
        ///     Subtitle 
        /// </param>
        /// <param name="iconSource">
        ///     Item icon
        /// </param>
        public void SetUnitItem(string subtitle, Uri iconSource)
        {
            // The cast relies on the XAML declaring a BitmapImage as this item's ImageSource. If
            // that markup is removed or replaced by another image type, "as" yields null and this
            // method throws a NullReferenceException. Setting UriSource changes the existing
            // bitmap in place, so the item keeps the same image object.
            UnitsItem.SubTitle = subtitle;
            (UnitsItem.ImageSource as BitmapImage).UriSource = iconSource;
        }

        /// <summary>
        ///     Set Route Settings Item
        /// </summary>
        /// <param name="subtitle">
        ///     Subtitle 
        /// </param>
        public void SetRouteSettingsItem(string subtitle)
        {
            RouteSettingsItem.SubTitle = subtitle;
        }

        /// <summary>
        ///     Set Location Item
        /// </summary>
        /// <param name="subtitle">
        ///     Subtitle
        /// </param>
        public void SetLocationItem(string subtitle)
        {
            LocationItem.SubTitle = subtitle;
        }

        /// <summary>
        ///     Set GPS Power Saving Item
        /// </summary>
        /// <param name="subtitle">
        ///     Subtitle
        /// </param>
        public void SetGPSPowerSavingItem(string subtitle)
        {
            GPSPowerSavingItem.SubTitle = subtitle;
        }

        /// <summary>
        ///     Set My Route Item
        /// </summary>
        /// <param name="subtitle">
        ///     Subtitle
        /// </param>
        public void SetMyRouteItem(string subtitle)
        {
            MyRouteItem.SubTitle = subtitle;
        }

        /// <summary>
        ///     Set My Route Item visibility
        /// </summary>
        /// <param name="visibility">
        ///     Visibility
        /// </param>
        public void SetMyRouteItemVisibility(Visibility visibility)
        {
            // Silverlight has only Visible and Collapsed. A collapsed item in the StackPanel takes
            // no space, so the entries below it move up.
            MyRouteItem.Visibility = visibility;
        }

        /// <summary>
        ///     Set My Route Item enabled
        /// </summary>
        /// <param name="isEnabled">
        ///     Boolean
        /// </param>
        public void SetMyRouteItemEnabled(bool isEnabled)
        {
            // Enabled state is independent of visibility, so a hidden item keeps whatever enabled
            // value it was last given.
            MyRouteItem.IsEnabled = isEnabled;
        }

        /// <summary>
        ///     Set Navigation License Item
        /// </summary>
        /// <param name="subtitle">
        ///     Subtitle
        /// </param>
        public void SetNavigationLicenseItem(string subtitle)
        {
            NavigationLicenseItem.SubTitle = subtitle;
        }

        /// <summary>
        ///     Set Online check box
        /// </summary>
        /// <param name="subtitle">
        ///     Subtitle
        /// </param>
        /// <param name="iconSource">
        ///     Icon
        /// </param>
        public void SetOnlineItem(string subtitle, Uri iconSource)
        {
            // Like the units icon, this depends on the BitmapImage declared in the XAML for
            // OnlineCheckBox. Despite its name, OnlineCheckBox is a ListItem, not a CheckBox, so
            // the online entry has no checked state of its own; callers reflect it through the
            // subtitle and icon.
            OnlineCheckBox.SubTitle = subtitle;
            (OnlineCheckBox.ImageSource as BitmapImage).UriSource = iconSource;
        }

        /// <summary>
        ///     Set Online check box visibility
        /// </summary>
        /// <param name="visibility">
        ///     Visibility
        /// </param>
        public void SetOnlineCheckBoxVisibility(Visibility visibility)
        {
            // Hiding this entry leaves OnlineItemClick subscriptions attached; they simply stop
            // firing while it is collapsed.
            OnlineCheckBox.Visibility = visibility;
        }

        /// <summary>
        ///     Set speed limit visibility
        /// </summary>
        /// <param name="visibility">
        ///     Visibility
        /// </param>
        public void SetSpeedLimitItemVisibility(Visibility visibility)
        {
            SpeedLimitItem.Visibility = visibility;
        }

        /// <summary>
        ///     Set route settings item visibility
        /// </summary>
        /// <param name="visibility">
        ///     Visibility
        /// </param>
        public void SetRouteSettingsItemVisbility(Visibility visibility)
        {
            RouteSettingsItem.Visibility = visibility;
        }

        /// <summary>
        ///     Show go online dialog with message
        /// </summary>
        /// <param name="message">
        ///     Message about offline route
        /// </param>
        /// <param name="action">
        ///     Check box action
        /// </param>
        public void ShowGoOnlineDialog(string message, Action action)
        {
            // The message and action are passed through unchanged, and the page is passed as this.
            // The remaining arguments are fixed for every call from this screen.
            CommonDialogHelper.ShowGoOnlineDialog(message, action, this, false, null, null, null);
        }
        #endregion
    }
}

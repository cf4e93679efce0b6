using Drive.Entities;
using Drive.FrameworkExtensions;
using System;
using System.Globalization;
using System.Windows;

namespace Drive.Pages
{
    /// <summary>
    /// Creates or edits a commute: its start, its destination and its times. Once the commute is saved the page
    /// offers to pin it to start.
    /// </summary>
    public partial class CommuteEditPage : ApplicationPage, Interfaces.ICommuteEditPage
    {
        public event RoutedEventHandler ToButtonClick
        {
            add { ToButton.Click += value; }
            remove { ToButton.Click -= value; }
        }

        public event RoutedEventHandler FromButtonClick
        {
            add { FromButton.Click += value; }
            remove { FromButton.Click -= value; }
        }

        public event RoutedEventHandler WhenButtonClick
        {
            add { WhenButton.Click += value; }
            remove { WhenButton.Click -= value; }
        }

        public event RoutedEventHandler SaveButtonClick
        {
            add { SaveButton.Click += value; }
            remove { SaveButton.Click -= value; }
        }

        public event RoutedEventHandler DeleteButtonClick
        {
            add { DeleteButton.Click += value; }
            remove { DeleteButton.Click -= value; }
        }

        public event RoutedEventHandler CancelButtonClick
        {
            add { CancelButton.Click += value; }
            remove { CancelButton.Click -= value; }
        }

        public event RoutedEventHandler PinToStartButtonClick
        {
            add { PinToStartButton.Click += value; }
            remove { PinToStartButton.Click -= value; }
        }

        public bool IsSaveButtonEnabled
        {
            get { return SaveButton.IsEnabled; }
            set { SaveButton.IsEnabled = value; }
        }

        public bool ShowCommuteCreationProgress
        {
            get { return CreationProgressBar.Visibility == Visibility.Visible; }
            set { CreationProgressBar.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public CommuteEditPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Editing a stored commute: its name is the title and it can be deleted.
        /// </summary>
        public void ApplyEditState(string title)
        {
            PageTitle.Text = title;
            DeleteButton.Visibility = Visibility.Visible;
        }

        public void ApplyPinToStartState(MyRouteMenuTileInfo tileInfo)
        {
            EditPanel.Visibility = Visibility.Collapsed;
            PinToStartPanel.Visibility = Visibility.Visible;
            PinToStartTileText.Text = tileInfo.DestinationName;
        }

        public void UpdateItems(CommuteEditInfo commuteEditInfo)
        {
            FromText.Text = commuteEditInfo.HasStartPoint ? commuteEditInfo.StartPoint.AddressTitle : "";
            ToText.Text = commuteEditInfo.HasEndPoint ? commuteEditInfo.EndPoint.AddressTitle : "";
            WhenText.Text = commuteEditInfo.HasToTime
                ? FormatTime(commuteEditInfo.ToTime.Value) + (commuteEditInfo.HasBackTime ? " - " + FormatTime(commuteEditInfo.BackTime.Value) : "")
                : "";
            IsSaveButtonEnabled = commuteEditInfo.HasStartPoint && commuteEditInfo.HasEndPoint;
        }

        private static string FormatTime(DateTime time)
        {
            return time.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern, CultureInfo.CurrentCulture);
        }
    }
}

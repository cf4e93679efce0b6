using Drive.Entities;
using Drive.FrameworkExtensions;
using Microsoft.Phone.Controls;
using System;
using System.Globalization;
using System.Windows;

namespace Drive.Pages
{
    /// <summary>
    /// The commute's times: going, and coming back when the return trip is on. Each time is picked on the time
    /// selector page.
    /// </summary>
    public partial class CommuteEditTimePage : ApplicationPage, Interfaces.ICommuteEditTimePage
    {
        private const string TIME_SELECTOR_PAGE_URI = "/Pages/CommuteEditTimeSelectorPage.xaml";

        public event EventHandler<System.Windows.Input.GestureEventArgs> TimeToPickerTapped
        {
            add { TimeToPicker.Tap += value; }
            remove { TimeToPicker.Tap -= value; }
        }

        public event EventHandler<System.Windows.Input.GestureEventArgs> TimeBackPickerTapped
        {
            add { TimeBackPicker.Tap += value; }
            remove { TimeBackPicker.Tap -= value; }
        }

        public event EventHandler<DateTimeValueChangedEventArgs> TimeToValueChanged
        {
            add { TimeToPicker.ValueChanged += value; }
            remove { TimeToPicker.ValueChanged -= value; }
        }

        public event EventHandler<DateTimeValueChangedEventArgs> TimeBackValueChanged
        {
            add { TimeBackPicker.ValueChanged += value; }
            remove { TimeBackPicker.ValueChanged -= value; }
        }

        public event RoutedEventHandler GoingBackCheckBoxClick
        {
            add { GoingBackCheckBox.Click += value; }
            remove { GoingBackCheckBox.Click -= value; }
        }

        /// <summary>
        /// Setting it shows or hides the return time; it raises no click.
        /// </summary>
        public bool GoingBackCheckBoxChecked
        {
            get { return GoingBackCheckBox.IsChecked == true; }
            set
            {
                GoingBackCheckBox.IsChecked = value;
                TimeBackPicker.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public CommuteEditTimePage()
        {
            InitializeComponent();
            TimeToPicker.PickerPageUri = new Uri(TIME_SELECTOR_PAGE_URI, UriKind.Relative);
            TimeBackPicker.PickerPageUri = new Uri(TIME_SELECTOR_PAGE_URI, UriKind.Relative);
        }

        public void UpdateItems(CommuteEditInfo commuteEditInfo)
        {
            TimeToPicker.Value = commuteEditInfo.ToTime;
            TimeToPicker.ShownValue = FormatTime(commuteEditInfo.ToTime);
            TimeBackPicker.Value = commuteEditInfo.BackTime;
            TimeBackPicker.ShownValue = FormatTime(commuteEditInfo.BackTime);
            TimeBackPicker.Visibility = GoingBackCheckBoxChecked ? Visibility.Visible : Visibility.Collapsed;
        }

        private static string FormatTime(DateTime? time)
        {
            return time.HasValue ? time.Value.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern, CultureInfo.CurrentCulture) : "";
        }
    }
}

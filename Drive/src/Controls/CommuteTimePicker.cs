using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using Drive.Controls.Interfaces;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Controls.Primitives;

namespace Drive.Controls
{
    /// <summary>
    /// A commute time: shows its value and, when tapped, opens the picker page; the time picked there becomes the
    /// value when the page is left.
    /// </summary>
    public class CommuteTimePicker : UserControl, ICommuteTimePicker
    {
        private readonly Image image = new Image();
        private readonly TextBlock valueText = new TextBlock();
        private DateTime? value;
        private PhoneApplicationFrame frame;
        private IDateTimePickerPage pickerPage;

        public event EventHandler<DateTimeValueChangedEventArgs> ValueChanged;

        public CommuteTimePicker()
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal };
            row.Children.Add(image);
            row.Children.Add(valueText);
            Content = row;
            Tap += OnTap;
        }

        public Uri PickerPageUri { get; set; }

        public ImageSource ImageSource
        {
            get { return image.Source; }
            set { image.Source = value; }
        }

        public string ShownValue
        {
            get { return valueText.Text; }
            set { valueText.Text = value; }
        }

        public DateTime? Value
        {
            get { return value; }
            set
            {
                var old = this.value;
                this.value = value;
                if (old != value && ValueChanged != null)
                    ValueChanged(this, new DateTimeValueChangedEventArgs(old, value));
            }
        }

        private void OnTap(object sender, GestureEventArgs e)
        {
            frame = Application.Current.RootVisual as PhoneApplicationFrame;
            if (frame == null || PickerPageUri == null)
                return;
            frame.Navigated += OnFrameNavigated;
            frame.Navigate(PickerPageUri);
        }

        /// <summary>
        /// Hands the value to the picker page when it opens and takes the picked one back when it is left.
        /// </summary>
        private void OnFrameNavigated(object sender, NavigationEventArgs e)
        {
            if (pickerPage == null && e.Content is IDateTimePickerPage)
            {
                pickerPage = (IDateTimePickerPage)e.Content;
                pickerPage.Value = value ?? DateTime.Now;
                return;
            }
            frame.Navigated -= OnFrameNavigated;
            var picked = pickerPage != null ? pickerPage.Value : null;
            pickerPage = null;
            if (picked.HasValue)
                Value = picked;
        }
    }
}

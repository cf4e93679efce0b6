using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Drive.Controls.Interfaces;

namespace Drive.Controls
{
    /// <summary>
    /// Picks one part of a commute time from its list: the hour (1-12 or 0-23 as the culture shows time), the
    /// minute, or AM/PM (collapsed where the culture has none).
    /// </summary>
    public class CommuteTimeSelector : UserControl, ICommuteTimeSelector
    {
        /// <summary>
        /// The list a selector picks from.
        /// </summary>
        public enum ListSelection { Hours, Minutes, AmPm }

        private readonly ListBox list = new ListBox();
        private ListSelection itemListSelection;

        public CommuteTimeSelector()
        {
            Content = list;
        }

        public DataTemplate ItemTemplate
        {
            get { return list.ItemTemplate; }
            set { list.ItemTemplate = value; }
        }

        public Size ItemSize { get; set; }

        public Thickness ItemMargin { get; set; }

        public bool IsExpanded { get; set; }

        public ListSelection ItemListSelection
        {
            get { return itemListSelection; }
            set
            {
                itemListSelection = value;
                var format = CultureInfo.CurrentCulture.DateTimeFormat;
                bool twelveHours = format.ShortTimePattern.Contains("h");
                switch (value)
                {
                    case ListSelection.Hours:
                        list.ItemsSource = (twelveHours ? Enumerable.Range(1, 12) : Enumerable.Range(0, 24)).Select(h => h.ToString(CultureInfo.CurrentCulture)).ToList();
                        break;
                    case ListSelection.Minutes:
                        list.ItemsSource = Enumerable.Range(0, 60).Select(m => m.ToString("00", CultureInfo.CurrentCulture)).ToList();
                        break;
                    default:
                        list.ItemsSource = new[] { format.AMDesignator, format.PMDesignator };
                        Visibility = twelveHours ? Visibility.Visible : Visibility.Collapsed;
                        break;
                }
            }
        }

        public string SelectedValue
        {
            get { return list.SelectedItem as string; }
            set { list.SelectedItem = value; }
        }
    }
}

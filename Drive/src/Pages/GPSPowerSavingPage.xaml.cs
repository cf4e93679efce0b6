/*
 * Code-behind for the GPS power-saving settings page. It gives the caller the toggle item's click
 * event and checked state, write-only subtitle and explanation texts, and the scroll container.
 * The page holds no logic of its own: it only forwards values to and from its XAML controls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Drive.Controls;
using Drive.FrameworkExtensions;
using Drive.Pages.Interfaces;
using Microsoft.Phone.Controls;

namespace Drive.Pages
{
    /// <summary>
    /// Shows settings page for GPS power-saving mode
    /// </summary>
    public partial class GPSPowerSavingPage : ApplicationPage, IGPSPowerSavingPage
    {
        /// <summary>
        /// Subscriptions go directly onto the item's Click, so the handlers receive the item itself
        /// as sender.
        /// </summary>
        public event EventHandler<RoutedEventArgs> GPSPowerSavingItemClick
        {
            add { GPSPowerSavingItem.Click += value; }
            remove { GPSPowerSavingItem.Click -= value; }

        }

        public ScrollableContainer PageScrollableContainer
        {
            get { return ScrollableContainer; }
        }

        /// <summary>
        /// Both text properties are write-only, so callers cannot read the displayed text back from
        /// the page.
        /// </summary>
        public string GPSPowerSavingSwitchSubtitle
        {
            set { SwitchSubtitle.Text = value; }
        }

        public string PageExplanationText
        {
            set { ExplanationText.Text = value; }
        }

        /// <summary>
        /// The nullable checked state is passed through unchanged in both directions, so a null
        /// state reaches callers as null.
        /// </summary>
        public bool? GPSPowerSavingItemValue
        {
            get
            {
                return GPSPowerSavingItem.IsChecked;
            }

            set
            {
                GPSPowerSavingItem.IsChecked = value;
            }
        }

        // Constructor
        public GPSPowerSavingPage()
        {
            this.InitializeComponent();
        }
    }
}

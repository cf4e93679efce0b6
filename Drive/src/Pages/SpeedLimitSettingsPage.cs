/*
 * Presents speed-limit warning settings: an on/off switch, an audio check box, and two sliders for
 * a lower and an upper speed bound, each with a title. Control events are exposed directly as page
 * events, and write-only properties let a controller push values, maximums, titles and value
 * formats into the controls. Switching the warner on or off swaps the switch subtitle, shows or
 * collapses every dependent control together, and then refreshes the scroll buttons. Scroll
 * position is kept in page State across navigation, and the container follows orientation.
 */
namespace Drive.Pages
{
    using System;
    using System.Windows;
    using Controls;
    using Controls.Toolkit;
    using Drive.FrameworkExtensions;
    using Drive.Pages.Interfaces;
    using Microsoft.Phone.Controls;

    public partial class SpeedLimitSettingsPage : ApplicationPage, ISpeedLimitSettingsPage
    {
        /// <summary>
        /// Each of these events adds and removes handlers directly on the named control, so senders
        /// and arguments are the control's own.
        /// </summary>
        public event EventHandler<RoutedEventArgs> EnabledItemClick
        {
            add { this.EnabledItem.Click += value; }
            remove { this.EnabledItem.Click -= value; }
        }

        public event RoutedEventHandler AudioEnabledItemClick
        {
            add { this.AudioEnabledCheckbox.Click += value; }
            remove { this.AudioEnabledCheckbox.Click -= value; }
        }

        public event EventHandler<RoutedPropertyChangedEventArgs<double>> LowSpeedSliderValueChange
        {
            add { this.LowSpeedSlider.ValueChanged += value; }
            remove { this.LowSpeedSlider.ValueChanged -= value; }
        }

        public event EventHandler<RoutedPropertyChangedEventArgs<double>> HighSpeedSliderValueChange
        {
            add { this.HighSpeedSlider.ValueChanged += value; }
            remove { this.HighSpeedSlider.ValueChanged -= value; }
        }

        /// <summary>
        /// Write-only. While the switch is still null from the constructor, the first assignment
        /// runs OnChecked or OnUnchecked directly so the subtitle and dependent controls are set.
        /// Later writes rely on the Checked and Unchecked subscriptions.
        /// </summary>
        public bool SpeedWarnerEnabled
        {
            set
            {
                // Problem: have to force these since the state change event doesn't fire until after Unchecked is called
                if(this.EnabledItem.IsChecked == null)
                {
                    if(value)
                    {
                        this.OnChecked(null, null);
                    }
                    else
                    {
                        this.OnUnchecked(null, null);
                    }
                }

                this.EnabledItem.IsChecked = value;
            }
        }

        public bool AudioEnabled
        {
            set
            {
                this.AudioEnabledCheckbox.IsChecked = value;
            }
        }

        public double LowSpeed
        {
            set
            {
                this.LowSpeedSlider.Value = value;
            }
        }

        public double HighSpeed
        {
            set
            {
                this.HighSpeedSlider.Value = value;
            }
        }

        /// <summary>
        /// The maximum setters and value setters are independent; a caller sets each one, and no
        /// order between them is enforced here.
        /// </summary>
        public double LowSpeedMaximum
        {
            set
            {
                this.LowSpeedSlider.Maximum = value;
            }
        }

        public double HighSpeedMaximum
        {
            set
            {
                this.HighSpeedSlider.Maximum = value;
            }
        }

        public string LowSpeedTitle
        {
            set
            {
                this.UnderBoundryTitle.Text = value;
            }
        }

        public string HighSpeedTitle
        {
            set
            {
                this.OverBoundryTitle.Text = value;
            }
        }

        public string LowSpeedValueFormat
        {
            set
            {
                this.LowSpeedSlider.ValueFormat = value;
            }
        }

        public string HighSpeedValueFormat
        {
            set
            {
                this.HighSpeedSlider.ValueFormat = value;
            }
        }
        
        public SpeedLimitSettingsPage()
        {
            this.InitializeComponent();

            // Takes the page's orientation at construction; OnOrientationChanged handles later
            // changes.
            this.ScrollableContainer.Orientation = this.Orientation;
            // Null marks the switch as not yet set through SpeedWarnerEnabled, which is what the
            // setter's null test looks for.
            this.EnabledItem.IsChecked = null;
            this.EnabledItem.Checked += this.OnChecked;
            this.EnabledItem.Unchecked += this.OnUnchecked;
            this.NavigatedFrom += this.OnNavigatedFrom;
            this.NavigatedTo += this.OnNavigatedTo;
            this.OrientationChanged += this.OnOrientationChanged;
        }
        
        /// <summary>
        /// Restores the scroll state that OnNavigatedFrom stored in page State.
        /// </summary>
        private void OnNavigatedTo(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            this.ScrollableContainer.LoadStateFrom(this.State);
        }

        private void OnNavigatedFrom(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            this.ScrollableContainer.SaveStateTo(this.State);
        }

        private void OnOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            this.ScrollableContainer.Orientation = e.Orientation;
        }

        /// <summary>
        /// Checked and Unchecked differ only in the subtitle resource and in whether the dependent
        /// controls are shown.
        /// </summary>
        private void OnChecked(object sender, RoutedEventArgs e)
        {
            this.EnabledItemTextBlock.Text = Drive.Common.Assets.i18n.StringResources.wp7_drive_speed_limit_alert_on_subitem;
            this.SetItemVisibilities(true);
        }

        private void OnUnchecked(object sender, RoutedEventArgs e)
        {
            this.EnabledItemTextBlock.Text = Drive.Common.Assets.i18n.StringResources.wp7_drive_speed_limit_alert_off_subitem;
            this.SetItemVisibilities(false);
        }

        /// <summary>
        /// The chained assignment gives the audio check box, both boundary items and both sliders
        /// the same visibility, so false collapses all five at once. Because that changes how much
        /// content there is, the scroll-button refresh follows through Deferred.Execute.
        /// </summary>
        private void SetItemVisibilities(bool visible)
        {
            Visibility visibility = visible ? Visibility.Visible : Visibility.Collapsed;

            this.AudioEnabledCheckbox.Visibility =
            this.UnderBoundryItem.Visibility =
            this.LowSpeedSlider.Visibility =            
            this.OverBoundryItem.Visibility =
            this.HighSpeedSlider.Visibility = visibility;
            
            Deferred.Execute(this.ScrollableContainer.UpdateScrollButtons);
        }
    }
}

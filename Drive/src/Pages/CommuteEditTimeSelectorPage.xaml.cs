/*
 * Windows Phone page for picking a time: it shows hour, minute and AM/PM selectors and reads or
 * writes each as a string. It keeps a nullable selected time, raising SelectedTimeChanged only
 * when the stored value really changes. Host code can add and remove CommuteTimeSelector controls
 * in the content panel. It builds an application bar whose save and cancel entries are passed on
 * to OkButtonClick and CancelButtonClick, so the owner decides what each does.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Drive.Pages.Interfaces;
using Microsoft.Phone.Shell;
using Drive.FrameworkExtensions;
using Drive.Common.Assets.i18n;
using Drive.Controls;

//addded for Adding selector for DateTimePicker
namespace Drive.Pages
{
    /// <summary>
    /// Carries the new nullable time to SelectedTimeChanged handlers; null means no time is
    /// selected.
    /// </summary>
    public class SeletedTimeEventArgs : EventArgs
    {
        public DateTime? SelectedTime;
    }
    public partial class CommuteEditTimeSelectorPage : ApplicationPage, ICommuteEditTimeSelectorPage, Microsoft.Phone.Controls.Primitives.IDateTimePickerPage

    {
        private ApplicationBarIconButton doneButton;
        private ApplicationBarIconButton cancelButton;
        private ApplicationBarMenuItem doneItem;
        private ApplicationBarMenuItem cancelItem;
        /// <summary>
        /// Backing store for Value; it is read and written only through that property.
        /// </summary>
        private DateTime? selectedTime;

        #region public events
        public event EventHandler OkButtonClick;
        public event EventHandler CancelButtonClick;
        /// <summary>
        /// Raised from the Value setter, never from the string selectors, so changing Hours or
        /// Minutes alone does not fire it.
        /// </summary>
        public event EventHandler<SeletedTimeEventArgs> SelectedTimeChanged;
        #endregion

        #region public properties
        /// <summary>
        /// Passes straight through to the selector's current value, with no parsing or range check.
        /// </summary>
        public string Hours
        {
            get { return HoursSelector.SelectedValue; }
            set { HoursSelector.SelectedValue = value; }
        }


        public string Minutes
        {
            get { return MinutesSelector.SelectedValue; }
            set { MinutesSelector.SelectedValue = value; }
        }

        
        public string AmPm
        {
            get { return AmPmSelector.SelectedValue; }
            set { AmPmSelector.SelectedValue = value; }
        }


        /// <summary>
        /// True only when the AM/PM selector is Visible; Collapsed gives false. There is no setter
        /// here.
        /// </summary>
        public bool IsAmPmVisible
        {
            get { return AmPmSelector.Visibility == Visibility.Visible; }
        }


        //added for Adding selector for DateTimePicker page
        public DateTime? Value
        {
            get { return selectedTime; }
            set
            {
                // Lifted nullable comparison: setting 07:30 while 07:30 is stored, or null while
                // null is stored, raises nothing.
                if (selectedTime != value)
                {
                    selectedTime = value;
                    // The event fires only when someone has subscribed; without a subscriber the
                    // value is still stored.
                    if (SelectedTimeChanged != null)
                    {
                        SelectedTimeChanged(this, new SeletedTimeEventArgs { SelectedTime = selectedTime });
                    }
                }
            }

        }
        #endregion

        public CommuteEditTimeSelectorPage()
        {
            InitializeComponent();
            CreateApplicationBar();
        }

        /// <summary>
        /// Appends to the end of the content panel's children, so controls appear in the order they
        /// were added.
        /// </summary>
        public void AddSelector(CommuteTimeSelector selector)
        {
            ContentPanel.Children.Add(selector);

        }

        public void RemoveSelector(CommuteTimeSelector selector)
        {
            ContentPanel.Children.Remove(selector);
        }


        /// <summary>
        /// Shared by the save icon button and the done menu item, so each click on either raises
        /// OkButtonClick exactly once.
        /// </summary>
        private void OnOkButtonClicked(object sender, EventArgs e)
        {
            if (OkButtonClick != null)
            {
                OkButtonClick(this, new EventArgs());

            }
        }


        private void OnCancelButtonClicked(object sender, EventArgs e)
        {
            if (CancelButtonClick != null)
            {
                CancelButtonClick(this, new EventArgs());

            }
        }
        #region Application Bar
        /// <summary>
        /// Builds a new bar on each call and assigns it to the page, replacing any earlier bar and
        /// its handlers.
        /// </summary>
        private void CreateApplicationBar()
        {
            ApplicationBar = new ApplicationBar
            {
                IsMenuEnabled = true,
                IsVisible = true,
                BackgroundColor = AppResources.Get<System.Windows.Media.Color>("UI_ApplicationBar_Background_Color"),
                ForegroundColor = AppResources.Get<System.Windows.Media.Color>("UI_Application_Foreground_Color"),
            };
            // Colours come from app resources and labels come from localized string resources, so
            // the bar follows the current language.
            doneButton = new ApplicationBarIconButton()
            {
                IconUri = new Uri("/Assets/Images/ApplicationBar/appbar.save.png", UriKind.Relative),
                Text = StringResources.wp7_drive_save_app_bar
            };

            cancelButton = new ApplicationBarIconButton()
            {
                IconUri = new Uri("/Assets/Images/ApplicationBar/appbar.cancel.png", UriKind.Relative),
                Text = StringResources.wp7_drive_cancel_app_bar
            };

            // The menu items repeat the two icon buttons, giving a second route to the same two
            // actions.
            doneItem = new ApplicationBarMenuItem
            {
                Text = StringResources.wp7_drive_ftu_done_not

            };
            cancelItem = new ApplicationBarMenuItem
            {
                Text = StringResources.wp7_drive_cancel_app_bar
            };
            doneButton.Click += OnOkButtonClicked;
            doneItem.Click += OnOkButtonClicked;
            cancelButton.Click += OnCancelButtonClicked;
            cancelItem.Click += OnCancelButtonClicked;
            ApplicationBar.Buttons.Add(doneButton);
            ApplicationBar.Buttons.Add(cancelButton);
            ApplicationBar.MenuItems.Add(doneItem);
            ApplicationBar.MenuItems.Add(cancelItem);


        }

        /// <summary>
        /// Applies only to the three built-in selectors; added CommuteTimeSelector controls keep
        /// their own flow direction.
        /// </summary>
        public void SetFlowDirection(FlowDirection flowDirection)
        {
            HoursSelector.FlowDirection = flowDirection;
            MinutesSelector.FlowDirection = flowDirection;
            AmPmSelector.FlowDirection = flowDirection;
        }
        #endregion
    }


}

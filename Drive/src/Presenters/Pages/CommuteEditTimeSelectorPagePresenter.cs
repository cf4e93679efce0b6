/*
 * Drives the page that edits one commute time as hour, minute and optional AM/PM strings. Setup
 * picks the outbound or return time according to the CurrentEditState that the time page set. A
 * change of selected time splits the value into those strings. OK parses them back into a 24-hour
 * time on today's date, stores it as the page Value and pops back. Cancel pops back without
 * changing Value.
 */
using Drive.Common.Assets.i18n;
using Drive.Controls.Toolkit.Primitives;
using Drive.Entities;
using Drive.FrameworkExtensions;
using Drive.Model;
using Drive.Pages;
using Drive.Pages.Interfaces;
using System;
using System.Collections.Generic;
using System.Windows.Navigation;

namespace Drive.Presenters.Pages
{
    public class CommuteEditTimeSelectorPagePresenter : ApplicationPagePresenter
    {
        private ICommuteEditTimeSelectorPage commuteEditTimeSelectorPage;
        private CommuteEditInfo commuteEditInfo;
        private DateTime? selectedTime;

        public override void Setup(FrameworkExtensions.IPage page)
        {   
            this.commuteEditTimeSelectorPage = (ICommuteEditTimeSelectorPage)page;
            this.commuteEditTimeSelectorPage.SelectedTimeChanged += this.OnSelectedTimeChanged;
            this.commuteEditTimeSelectorPage.OkButtonClick += this.OnOkButtonClicked;
            this.commuteEditTimeSelectorPage.CancelButtonClick += this.OnCancelButtonClicked;
            this.commuteEditTimeSelectorPage.NavigatedTo += this.OnNavigatedTo;            
            this.commuteEditInfo = ApplicationModel.Instance.CommuteEditInfo;
            // Read once, when the presenter is set up.
            this.selectedTime = this.commuteEditInfo.CurrentEditState == CommuteEditInfo.EditState.ToTime ? this.commuteEditInfo.ToTime : this.commuteEditInfo.BackTime;
        }
      
        private void OnNavigatedTo(object sender, NavigationEventArgs e)
        {
            // Only a new page instance is seeded, so returning to an existing instance keeps its
            // value.
            if (this.commuteEditTimeSelectorPage.IsNewPageInstance)
            {
                if (this.selectedTime != this.commuteEditTimeSelectorPage.Value)
                {
                    this.commuteEditTimeSelectorPage.Value = this.selectedTime;
                }
            }
        }

        private void OnCancelButtonClicked(object sender, EventArgs e)
        {
            NavigationHelper.PopBack();
        }

        private void OnOkButtonClicked(object sender, EventArgs e)
        {
            // Hours and Minutes must be numeric strings; int.Parse throws FormatException
            // otherwise.
            int hours = int.Parse(this.commuteEditTimeSelectorPage.Hours);
            int minutes = int.Parse(this.commuteEditTimeSelectorPage.Minutes);
            if (this.commuteEditTimeSelectorPage.IsAmPmVisible)
            {
                // 12-hour to 24-hour conversion: "3" PM becomes 15, "12" PM stays 12 and "12" AM
                // becomes 0.
                if (this.commuteEditTimeSelectorPage.AmPm == "PM" && hours != 12)
                {
                    hours += 12;
                }
                if (this.commuteEditTimeSelectorPage.AmPm == "AM" && hours == 12)
                {
                    hours = 0;
                }
            }
            // Today's date with zero seconds; only the time of day matters here.
            this.commuteEditTimeSelectorPage.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, hours, minutes, 0);
            NavigationHelper.PopBack();                        
        }

        private void OnSelectedTimeChanged(object sender, SeletedTimeEventArgs e)
        {
            // A null selection becomes DateTime.MinValue, whose time of day is midnight.
            DateTimeWrapper selectedDate = new DateTimeWrapper(e.SelectedTime.GetValueOrDefault());
            this.commuteEditTimeSelectorPage.Hours = selectedDate.HourNumber;
            this.commuteEditTimeSelectorPage.Minutes = selectedDate.MinuteNumber;
            // An empty AM/PM string leaves the page's AmPm value as it was.
            if (selectedDate.AmPmString != string.Empty)
            {
                this.commuteEditTimeSelectorPage.AmPm = selectedDate.AmPmString;
            }
        }        
    }
}

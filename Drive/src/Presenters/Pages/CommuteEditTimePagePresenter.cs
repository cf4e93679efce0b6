/*
 * Drives the page for setting the outbound time of a commute and an optional return time switched
 * on by a checkbox. The backTime field keeps the last return time chosen even while the checkbox
 * is off, whereas the edit info's BackTime is null then. Switching the checkbox back on therefore
 * restores the earlier value. Tapping a picker records in the edit info which time the selector
 * page will edit. The checkbox state and return time are saved on every departure and restored
 * after tombstoning.
 */
using Drive.Controls;
using Drive.Entities;
using Drive.Model;
using Drive.Pages.Interfaces;
using Microsoft.Phone.Controls;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using Windows.Foundation;

namespace Drive.Presenters.Pages
{
    public class CommuteEditTimePagePresenter : ApplicationPagePresenter
    {
        private ICommuteEditTimePage commuteEditTimePage;  
        private CommuteEditInfo commuteEditInfo;   
        private DateTime? backTime;
        private bool isGoingBackEnabled;

        public override void Setup(FrameworkExtensions.IPage page)
        {
            this.commuteEditTimePage = (ICommuteEditTimePage)page;
            this.commuteEditTimePage.TimeToValueChanged += this.OnTimeToValueChanged;
            this.commuteEditTimePage.TimeBackValueChanged += this.OnTimeBackValueChanged;
            this.commuteEditTimePage.TimeToPickerTapped += this.OnTimeToPickerTapped;
            this.commuteEditTimePage.TimeBackPickerTapped += this.OnTimeBackPickerTapped;
            this.commuteEditTimePage.GoingBackCheckBoxClick += this.OnGoingBackCheckBoxClicked;
            this.commuteEditTimePage.NavigatedTo += this.OnNavigatedTo;
            this.commuteEditTimePage.NavigatedFrom += this.OnNavigatedFrom;                                                
            this.commuteEditInfo = ApplicationModel.Instance.CommuteEditInfo;

            // Starting values come from the edit info; HasBackTime decides whether the checkbox
            // starts checked.
            this.backTime = this.commuteEditInfo.BackTime;
            this.isGoingBackEnabled = this.commuteEditInfo.HasBackTime;
            this.commuteEditTimePage.GoingBackCheckBoxChecked = this.isGoingBackEnabled;
            this.commuteEditTimePage.UpdateItems(this.commuteEditInfo);
        }

        private void OnNavigatedTo(object sender, NavigationEventArgs e)
        {            
            if (this.commuteEditTimePage.ComingBackFromTombstoning)
            {              
                this.backTime = this.commuteEditTimePage.PageState["backTime"] as DateTime?;
                // The cast needs the key, which OnNavigatedFrom writes on every departure.
                this.isGoingBackEnabled = (bool)this.commuteEditTimePage.PageState["isGoingBackEnabled"];
                this.commuteEditTimePage.GoingBackCheckBoxChecked = this.isGoingBackEnabled;
                this.commuteEditTimePage.UpdateItems(this.commuteEditInfo);
            }            
        }

        private void OnNavigatedFrom(object sender, NavigationEventArgs e)
        {
            // Written on every departure, whatever the navigation mode, so a restore after
            // tombstoning always finds both keys.
            this.commuteEditTimePage.PageState["backTime"] = this.backTime;
            this.commuteEditTimePage.PageState["isGoingBackEnabled"] = this.isGoingBackEnabled;
        }

        private void OnGoingBackCheckBoxClicked(object sender, RoutedEventArgs e)
        {
            // The flag is flipped rather than read from the checkbox. For example, off with
            // backTime 17:30: a click turns it on and sets BackTime to 17:30. A second click sets
            // BackTime to null while backTime still holds 17:30.
            this.isGoingBackEnabled = !this.isGoingBackEnabled;
            if (this.isGoingBackEnabled)
            {
                this.commuteEditInfo.BackTime = this.backTime;
                this.commuteEditTimePage.UpdateItems(this.commuteEditInfo);
            }
            else
            {
                this.commuteEditInfo.BackTime = null;
            }
            this.commuteEditTimePage.UpdateItems(this.commuteEditInfo);    
        }

        private void OnTimeToPickerTapped(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // The selector page reads this state to decide whether it edits ToTime or BackTime.
            this.commuteEditInfo.SetCurrentEditState(CommuteEditInfo.EditState.ToTime);
        }

        private void OnTimeBackPickerTapped(object sender, System.Windows.Input.GestureEventArgs e)
        {
            this.commuteEditInfo.SetCurrentEditState(CommuteEditInfo.EditState.BackTime);
        }

        private void OnTimeToValueChanged(object sender, DateTimeValueChangedEventArgs e)
        {
            CommuteTimePicker senderPicker = (CommuteTimePicker)sender;
            this.commuteEditInfo.ToTime = e.NewDateTime;
            this.commuteEditTimePage.UpdateItems(this.commuteEditInfo);
        }

        private void OnTimeBackValueChanged(object sender, DateTimeValueChangedEventArgs e)
        {
            CommuteTimePicker senderPicker = (CommuteTimePicker)sender;
            // While the return is off, a picked time does not reach the edit info.
            if (this.isGoingBackEnabled)
            {
                this.commuteEditInfo.BackTime = e.NewDateTime;
            }
            this.commuteEditTimePage.UpdateItems(this.commuteEditInfo);
            if (this.isGoingBackEnabled)
            {
                // Kept in step so a later uncheck and recheck brings back this value.
                this.backTime = this.commuteEditInfo.BackTime;
            }           
        }        
    }
}

/*
 * Drives a page that either creates a new commute or edits a stored one, choosing the path by the
 * IsManualCreation flag of the CommuteEditInfo model shared through ApplicationModel.Instance.
 * Setup binds the page events and services. Each arrival on the page pauses route synchronization
 * and fills the model, either from the current position and nearby favorites (creation) or from
 * the stored commute (edition). The start, end and time buttons open sub-pages that work on the
 * same shared model. Saving either creates the commute asynchronously and reacts to the returned
 * error code, or writes the chosen points into favorites and into both directions of the commute,
 * then goes back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Device.Location;
using System.Windows;
using System.Windows.Navigation;
using Drive.Common.Assets.i18n;
using Drive.Common.Controls;
using Drive.Common.Utils;
using Drive.Entities;
using Drive.FrameworkExtensions;
using Drive.Model;
using Drive.Pages.Interfaces;
using Drive.Services.Interfaces;
using Drive.Utils;
using Nokia.CALTATO;

namespace Drive.Presenters.Pages
{
    /// <summary>
    /// Setup must run before the page raises any event, since every handler uses the fields it
    /// fills.
    /// </summary>
    public class CommuteEditPagePresenter : ApplicationPagePresenter
    {
        #region Private constants

        /// <summary>
        /// Timeout in milliseconds (5 seconds) passed to the reverse geocoder when the start point
        /// comes from the current position.
        /// </summary>
        private const int REVERSE_GEOCODING_TIMEOUT_MS = 5000;

        #endregion

        #region Fields

        /// <summary>
        /// Set once by the static constructor to 08:00 on the day it runs, and not refreshed
        /// afterwards; used only when the model has no to-time yet.
        /// </summary>
        private static readonly DateTime DEFAULT_TO_TIME;
        private static readonly DateTime DEFAULT_BACK_TIME;

        private ICommuteEditPage commuteEditPage;
        /// <summary>
        /// In edition it is loaded by SetupCommuteEdition; in creation it stays unset until a
        /// Success result arrives. Delete and the edit save dereference it.
        /// </summary>
        private ICommute commute;

        private IMyRouteStorageService myRouteStorage;
        private IPositioningService positioning;
        private IFavoritesService favorites;
        private IAnalyticsService analytics;

        CommuteEditInfo commuteEditInfo;
        private IReverseGeoCoder reverseGeoCoder;
        /// <summary>
        /// Ids of commutes created through this presenter instance, handed to the shared model when
        /// the user navigates back.
        /// </summary>
        private List<uint> freshCreatedCommutes;

        /// <summary>
        /// Set when the pin button creates a tile; OnNavigatedFrom stores it in PageState so the
        /// next arrival skips the setup.
        /// </summary>
        private bool pinningToStart;
        /// <summary>
        /// Keeps SetupPinToStart from running more than once per presenter.
        /// </summary>
        private bool pinToStartShown;

        #endregion

        public override void Setup(IPage page)
        {
            commuteEditPage = (ICommuteEditPage)page;

            myRouteStorage = ApplicationContext.Services.MyRouteStorage;
            positioning = ApplicationContext.Services.Positioning;
            favorites = ApplicationContext.Services.FavoritesService;
            analytics = ApplicationContext.Services.Analytics;

            commuteEditPage.NavigatedTo += OnNavigatedTo;
            commuteEditPage.NavigatedFrom += OnNavigatedFrom;
            commuteEditPage.RemovedFromJournal += OnRemovedFromJournal;

            commuteEditPage.SaveButtonClick += OnSaveButtonClicked;
            commuteEditPage.DeleteButtonClick += OnDeleteButtonClicked;
            commuteEditPage.FromButtonClick += OnFromButtonClicked;
            commuteEditPage.ToButtonClick += OnToButtonClicked;
            commuteEditPage.WhenButtonClick += OnWhenButtonClicked;
            commuteEditPage.CancelButtonClick += OnCancelButtonClicked;

            commuteEditPage.PinToStartButtonClick += OnPinToStartButtonClicked;

            this.reverseGeoCoder = ApplicationContext.Services.CreateReverseGeoCoder();
            this.commuteEditInfo = ApplicationModel.Instance.CommuteEditInfo;

            this.freshCreatedCommutes = new List<uint>();
        }

        private void OnFromButtonClicked(object sender, EventArgs e)
        {
            // Records the start point as the one being edited in the shared model before leaving;
            // manual creation uses the picker page, edition the location page.
            this.commuteEditInfo.SetCurrentEditState(CommuteEditInfo.EditState.StartPoint);
            
            if (this.commuteEditInfo.IsManualCreation)
            {
                NavigationHelper.Navigate("/Pages/CommuteEditLocationPickerPage.xaml");
            }
            else
            {
                NavigationHelper.Navigate("/Pages/CommuteEditLocationPage.xaml");
            }
        }

        private void OnToButtonClicked(object sender, EventArgs e)
        {
            // Same as the start button, with the end point recorded as the one being edited.
            this.commuteEditInfo.SetCurrentEditState(CommuteEditInfo.EditState.EndPoint);

            if (this.commuteEditInfo.IsManualCreation)
            {
                NavigationHelper.Navigate("/Pages/CommuteEditLocationPickerPage.xaml");
            }
            else
            {
                NavigationHelper.Navigate("/Pages/CommuteEditLocationPage.xaml");
            }
        }

        private void OnWhenButtonClicked(object sender, EventArgs e)
        {
            NavigationHelper.Navigate("/Pages/CommuteEditTimePage.xaml");
        }

        private void OnDeleteButtonClicked(object sender, EventArgs e)
        {
            new Dialog()
            {
                Message = StringResources.WP_Drive_MyCommute_Confirmation_Delete,
                FirstButtonText = StringResources.wp7_drive_yes_btn_short,
                SecondButtonText = StringResources.wp7_drive_no_btn_short,
                CloseCallback = closeReason =>
                {
                    if (closeReason == CloseReason.FirstButton)
                    {
                        // Finds the opposite-direction commute by swapped place ids, so deleting A
                        // to B also deletes a stored B to A; only the first match is taken.
                        var commute2 =
                            myRouteStorage.GetAllCommutes().FirstOrDefault(
                                (x) => x.Start.Id == commute.End.Id && x.End.Id == commute.Start.Id);
 
                        if (commute2 != null)
                        {
                            myRouteStorage.DeleteCommute(commute2);
                        }
                        
                         // The edited commute itself is deleted after its opposite, then the page
                         // closes.
                         myRouteStorage.DeleteCommute(commute);
                        this.SyncAndGoBack();
                    }
                }
            }.Show((ApplicationPage)this.Page);
        }

        private async void OnSaveButtonClicked(object sender, EventArgs e)
        {
            if (this.commuteEditInfo.IsManualCreation)
            {
                // Save is disabled and progress shown before the await, so a second tap cannot
                // start another creation; OnCommuteCreated sets both again.
                this.commuteEditPage.IsSaveButtonEnabled = false;
                this.commuteEditPage.ShowCommuteCreationProgress = true;

                ICommuteCreatedArgs createdArgs =
                    await
                    this.myRouteStorage.CreateCommuteAsync(this.commuteEditInfo.StartPoint,
                                                                this.commuteEditInfo.EndPoint,
                                                                this.commuteEditInfo.ToTime,
                                                                this.commuteEditInfo.BackTime);

                this.OnCommuteCreated(createdArgs);
            }
            else
            {
                // Edition path: no route request is made, only the stored favorites and commutes
                // are updated.
                this.UpdateFavoritesAndCommutes();
                this.SyncAndGoBack();
            }
        }

        private void SyncAndGoBack()
        {
            // PopBack leaves this page. When account synchronization is not possible, one more
            // back entry is removed as well, once the sign-in page is shown.
            NavigationHelper.PopBack();

            if (!this.favorites.CheckAndHandleAccountSynchronizationPossible())
            {
                NavigationHelper.RemoveBackEntryWhenNavigated();
            }
        }

        private void OnCancelButtonClicked(object sender, RoutedEventArgs e)
        {
            // Progress is hidden right away; in OnCommuteCreated a Cancelled result shows no
            // dialog.
            this.myRouteStorage.CancelCommuteCreation();

            this.commuteEditPage.ShowCommuteCreationProgress = false;
        }

        private void OnCommuteCreated(ICommuteCreatedArgs e)
        {
            this.commuteEditPage.ShowCommuteCreationProgress = false;
            // After Success the Save button stays disabled. After any other outcome, including
            // Cancelled and NetworkError, it is re-enabled so the user can change the points and
            // try again.
            this.commuteEditPage.IsSaveButtonEnabled = e.Error != MyRouteError.Success;

            // Each failure code maps to one message; unknown codes reuse the RouteTooLong message.
            switch (e.Error)
            {
                case MyRouteError.Success:
                    this.commute = e.Commute;
                    this.freshCreatedCommutes.Add(e.Commute.Id);

                    // With a commute tile already present, or first-time setup not done, the flow
                    // moves on at once; otherwise the pin-to-start offer is shown. Example: no
                    // tile and setup done leads to SetupPinToStart.
                    if (MyRouteTileHelper.FindCommuteTile() != null || !ApplicationContext.Services.AppSettings.MyRouteFTUSetupDone)
                    {
                        this.NavigateAfterCommuteCreation();
                    }
                    else
                    {
                        if (!pinToStartShown)
                        {
                            SetupPinToStart();
                            // Unlike SyncAndGoBack, the return value is ignored here.
                            this.favorites.CheckAndHandleAccountSynchronizationPossible();
                        }
                    }

                    break;
                case MyRouteError.NoRoute:
                    CommuteCreationErrorDialog(StringResources.WP_Drive_MyCommute_Error_NoRoute_1);
                    break;

                case MyRouteError.Cancelled:
                    // do nothing
                    break;

                case MyRouteError.NetworkError:
                    CommuteCreationErrorDialog(StringResources.WP_Drive_SomethingWrong);
                    break;
                
                case MyRouteError.RouteTooLong:
                    CommuteCreationErrorDialog(StringResources.WP_Drive_MyCommute_Error_NoRoute_2);
                    break;

                case MyRouteError.RouteTooCloseToCurrentPos:
                    CommuteCreationErrorDialog(StringResources.WP_Drive_MyCommute_Error_NoRoute_3);
                    break;

                case MyRouteError.RouteSamePoint:
                    CommuteCreationErrorDialog(StringResources.WP_Drive_MyCommute_Error_NoRoute_4);
                    break;

                default:
                    CommuteCreationErrorDialog(StringResources.WP_Drive_MyCommute_Error_NoRoute_2);
                    break;
            }
        }

        private async void OnNavigatedTo(object sender, NavigationEventArgs e)
        {
            // Synchronization stays off until OnNavigatedFrom turns it back on.
            myRouteStorage.IsSyncAllowed = false;

            // Cancel at the first possible moment
            await myRouteStorage.CancelSynchronizeAsync();

            // The key is present only after the page was left while pinning; a back navigation
            // then continues the post-creation flow, and any other mode returns without redoing
            // the setup.
            if (this.commuteEditPage.PageState.ContainsKey("pinningToStart"))
            {
                if (e.NavigationMode == NavigationMode.Back)
                {
                    NavigateAfterCommuteCreation();
                }
                return;
            }

            if (this.commuteEditInfo.IsManualCreation)
            {
                this.SetupCommuteCreation();
            }
            else
            {
                this.SetupCommuteEdition();
            }
        }

        private void OnNavigatedFrom(object sender, NavigationEventArgs e)
        {
            this.myRouteStorage.IsSyncAllowed = true;

            // Cancelling the geocoder makes a pending SetupCommuteCreation see RequestCanceled and
            // leave the start point alone.
            this.StopReverseGeoCoding();

            if (this.commuteEditInfo.IsManualCreation)
            {
                // Cancels a creation still running when the page is left.
                this.myRouteStorage.CancelCommuteCreation();
            }

            if (pinningToStart)
            {
                // Only a true value is written; the key's presence is what OnNavigatedTo tests.
                this.commuteEditPage.PageState["pinningToStart"] = pinningToStart;
            }

            if (e.NavigationMode == NavigationMode.Back)
            {
                // The list itself is handed to the model, and clearing the edit state ends the
                // edit session.
                this.commuteEditInfo.FreshCreatedCommutes = this.freshCreatedCommutes;
                this.commuteEditInfo.SetCurrentEditState(CommuteEditInfo.EditState.None);
            }
        }

        private void OnRemovedFromJournal(object sender, JournalEntryRemovedEventArgs e)
        {
            // Resets the shared model so a later visit does not start in creation mode or with a
            // point marked as being edited.
            this.commuteEditInfo.SetCurrentEditState(CommuteEditInfo.EditState.None);
            this.commuteEditInfo.IsManualCreation = false;
        }

        private void OnPinToStartButtonClicked(object sender, RoutedEventArgs e)
        {
            // Without a commute tile, the flag is set, the action logged and an empty tile
            // created; with one, the flow continues as after creation.
            if (MyRouteTileHelper.FindCommuteTile() == null)
            {
                this.pinningToStart = true;

                this.analytics.LogEvent("MC_SETTING_PIN_TO_START", 0, "Action", "Added");

                LiveTileHelper.CreateEmptyTile();
            }
            else
            {
                this.NavigateAfterCommuteCreation();
            }
        }

        /// <summary>
        /// After first-time setup it closes the page; before it, it clears the edit state and opens
        /// the first-time pin page.
        /// </summary>
        public void NavigateAfterCommuteCreation()
        {
            if (ApplicationContext.Services.AppSettings.MyRouteFTUSetupDone)
            {
                this.SyncAndGoBack();
            }
            else
            {
                this.commuteEditInfo.SetCurrentEditState(CommuteEditInfo.EditState.None);
                NavigationHelper.Navigate("/Pages/FTU/MyRoutePinToStartPage.xaml");
            }
        }

        private void SetupPinToStart()
        {
            // Preview data for the pin offer; AverageTime is read as seconds for both times, so
            // 1800 gives 30 minutes. The remaining flags are fixed values.
            var menuTileInfo = new MyRouteMenuTileInfo()
            {
                TravelTime = TimeSpan.FromSeconds(this.commute.AverageTime),
                EstimatedTime = TimeSpan.FromSeconds(this.commute.AverageTime),
                Warning = WarningLevel.AboveTypIncident,
                DestinationName = this.commute.DestinationName,
                HasCommute = true,
                IsOnline = true,
                GPSEnabled = true,
                IsUserEnabled = true
            };

            pinToStartShown = true;
            commuteEditPage.ApplyPinToStartState(menuTileInfo);
        }

        private void UpdateFavoritesAndCommutes()
        {
            // A FavoriteId of zero or below is taken as not yet saved, so the point is added
            // first; both points are updated either way.
            if (commuteEditInfo.StartPoint.FavoriteId <= 0)
            {
                this.favorites.Add(this.commuteEditInfo.StartPoint);
            }

            if (commuteEditInfo.EndPoint.FavoriteId <= 0)
            {
                this.favorites.Add(this.commuteEditInfo.EndPoint);
            }

            this.favorites.Update(this.commuteEditInfo.StartPoint);
            this.favorites.Update(this.commuteEditInfo.EndPoint);

            // The opposite commute is looked up by swapped place ids before AssociateFavourites
            // runs, as the delete does. This way the match uses the places the commutes had
            // before this edit.
            var oppositeCommute = this.myRouteStorage.GetAllCommutes().Where(
            x => x.End.Id == commute.Start.Id
                &&
                x.Start.Id == commute.End.Id).FirstOrDefault();

            // The edited commute gets the new points; its opposite gets them swapped, so editing A
            // to B into C to D turns B to A into D to C.
            myRouteStorage.AssociateFavourites(commute, commuteEditInfo.StartPoint, commuteEditInfo.EndPoint);
            
            if (oppositeCommute != null)
                 myRouteStorage.AssociateFavourites(oppositeCommute, commuteEditInfo.EndPoint, commuteEditInfo.StartPoint);
        }

        private void StopReverseGeoCoding()
        {
            this.reverseGeoCoder.CancelAll();
        }

        private async void SetupCommuteCreation()
        {
            // Defaults are applied only when no to-time is set, and both times are set together.
            if (!this.commuteEditInfo.HasToTime)
            {
                this.commuteEditInfo.ToTime = DEFAULT_TO_TIME;
                this.commuteEditInfo.BackTime = DEFAULT_BACK_TIME;
            }

            // The page is refreshed before awaiting the position so the times appear at once.
            this.commuteEditPage.UpdateItems(this.commuteEditInfo);

            // Only a missing start point is filled from the position; an existing one is kept.
            if (!this.commuteEditInfo.HasStartPoint)
            {
                GeoCoordinate from = await this.positioning.GetPositionAsync();

                // Search range passed to GetFavoriteInRange around the current position.
                const Double averageHighestPrecisionRange = 100;

                IEnumerable<Destination> range = FavoritesHelper.GetFavoriteInRange(this.favorites,
                                                                                          from,
                                                                                          averageHighestPrecisionRange);

                if (range.Any())
                {
                    // Checked again because the model can change while the position is awaited.
                    if (!this.commuteEditInfo.HasStartPoint)
                    {
                        // The first favorite in range is used and is not marked as the current
                        // position.
                        this.commuteEditInfo.StartPoint = range.First();
                        this.commuteEditInfo.IsStartPointCurrentPosition = false;
                    }
                }
                else
                {
                    ReverseGeoCodeResult result = await this.reverseGeoCoder.ReverseGeoCode(from,
                                                                                            ReverseGeocodingMode.OnlineOffline,
                                                                                            REVERSE_GEOCODING_TIMEOUT_MS);

                    // A result is ignored if a start point was set during the await or the request
                    // was cancelled; other errors still fall through to the undefined location.
                    if ( !this.commuteEditInfo.HasStartPoint && result.Error != FinderError.RequestCanceled )
                    {
                        this.commuteEditInfo.IsStartPointCurrentPosition = true;
                        // With no geocoded destination, an undefined location at the position is
                        // used instead.
                        this.commuteEditInfo.StartPoint = result.Destination ??
                                                                FavoritesHelper.GetUndefinedLocation(this.favorites, from);
                    }
                }

                this.commuteEditPage.UpdateItems(this.commuteEditInfo);
            }
        }

        private void SetupCommuteEdition()
        {
            // Points already in the model, for example after returning from a location page, are
            // kept; otherwise the stored destination is used, or the converted place when none is
            // found.
            this.commute = this.myRouteStorage.GetCommuteById(commuteEditInfo.CommuteId);

            if (!commuteEditInfo.HasStartPoint)
            {
                commuteEditInfo.StartPoint = myRouteStorage.GetDestinationForPlace(commute.Start) ??
                                          commute.Start.ToDriveDestination();
            }

            if (!commuteEditInfo.HasEndPoint)
            {
                commuteEditInfo.EndPoint = myRouteStorage.GetDestinationForPlace(commute.End) ??
                                          commute.End.ToDriveDestination();
            }

            // Edition clears both times in the model.
            this.commuteEditInfo.ToTime = null;
            this.commuteEditInfo.BackTime = null;

            // Builds a title such as "Home - Work" from the two address titles.
            String title = String.Format("{0} - {1}",
                                         this.commuteEditInfo.StartPoint.AddressTitle,
                                         this.commuteEditInfo.EndPoint.AddressTitle);
            this.commuteEditPage.ApplyEditState(title);

            this.commuteEditPage.UpdateItems(this.commuteEditInfo);
        }

        /// <summary>
        /// One-button dialog used for every failed creation.
        /// </summary>
        private void CommuteCreationErrorDialog(String message)
        {
            new Dialog()
            {
                Message = message,
                FirstButtonText = StringResources.wp7_drive_ok_btn_short
            }.Show((ApplicationPage)this.Page);
        }

        /// <summary>
        /// Both defaults take the current date when the type is initialized, for example 08:00 and
        /// 15:00 of that day.
        /// </summary>
        static CommuteEditPagePresenter()
        {
            DEFAULT_TO_TIME = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 8, 0, 0);
            DEFAULT_BACK_TIME = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 15, 0, 0);
        }
    }
}

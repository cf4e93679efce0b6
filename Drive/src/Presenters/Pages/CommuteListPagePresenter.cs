/*
 * Presenter for the commute list page. It builds a flat list of stored commutes, hiding the
 * reverse-direction twin of each pair, and a set of pivot items for the commutes near the current
 * position. Setup wires the page events and must run before any navigation event arrives. When the
 * page is navigated to, background synchronisation of the commute storage is stopped, both lists
 * are rebuilt when the page instance is new or the user is returning from the edit page, and a new
 * instance selects a suggested pivot. Leaving the page re-enables synchronisation, and the pivot
 * presenters are terminated when the page leaves the journal.
 */
using Drive.Common.Assets.i18n;
using Drive.Controls;
using Drive.Controls.Interfaces;
using Drive.Entities;
using Drive.Exceptions;
using Drive.FrameworkExtensions;
using Drive.Model;
using Drive.Pages.Interfaces;
using Drive.Presenters.CommonActions;
using Drive.Presenters.Controls;
using Drive.Presenters.Controls.Interfaces;
using Drive.Services.Interfaces;
using Drive.Utils;
using Microsoft.Phone.Controls;
using Nokia.CALTATO;
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Navigation;

namespace Drive.Presenters.Pages
{
    public class CommuteListPagePresenter : ApplicationPagePresenter
    {
        #region Fields

        /// <summary>
        /// One presenter is added here for each pivot item created in SetupCommuteAroundPivotItems.
        /// Entries are found by content reference or by commute Id, and the list is terminated and
        /// cleared in OnRemovedFromJournal.
        /// </summary>
        private List<ICommutePivotItemContentPresenter> pivotItemPresenters = new List<ICommutePivotItemContentPresenter>();

        private ICommuteListPage commuteListPage;
        private IMyRouteService myRoute;
        private IMyRouteStorageService myRouteStorage;
        private IFavoritesService favorites;
        private IPositioningService positioning;
        private IAnalyticsService analytics;
        /// <summary>
        /// Shared through ApplicationModel with the edit page. It carries the commute to edit,
        /// whether a new commute is being created, and the Ids of commutes created since the list
        /// was opened.
        /// </summary>
        private CommuteEditInfo commuteEditInfo;

        /// <summary>
        /// Rebuilt on every SetupAllCommutesList call and handed to the page as the full list of
        /// list box items.
        /// </summary>
        private List<UIElement> allElementsList;

        private IList<ICommute> commutes;
        /// <summary>
        /// Maps a commute Id to its pivot item. It is an empty dictionary, never null, after Setup,
        /// so the Keys and ContainsKey calls in the other methods can rely on it.
        /// </summary>
        private Dictionary<uint, PivotItem> commutesAround;
        /// <summary>
        /// Set before navigating to the edit page, so the next NavigatedTo rebuilds the lists even
        /// though the page instance is reused. It is cleared after every NavigatedTo.
        /// </summary>
        private bool setupOnNavigatedTo = false;

        #endregion

        #region Methods

        /// <summary>
        /// Caches the services and subscribes to the page events. ResetPivotItems runs last so the
        /// page starts with an empty pivot list and commutesAround is initialised.
        /// </summary>
        public override void Setup(IPage page)
        {
            myRoute = ApplicationContext.Services.MyRoute;
            myRouteStorage = ApplicationContext.Services.MyRouteStorage;
            positioning = ApplicationContext.Services.Positioning;
            favorites = ApplicationContext.Services.FavoritesService;
            analytics = ApplicationContext.Services.Analytics;

            commuteListPage = page as ICommuteListPage;

            commuteListPage.NavigatedTo += OnNavigatedTo;
            commuteListPage.NavigatedFrom += OnNavigatedFrom;
            commuteListPage.RemovedFromJournal += OnRemovedFromJournal;
            commuteListPage.CreateCommuteButtonClick += OnCreateCommuteButtonClicked;
            commuteListPage.PivotSelectionChanged += OnPivotSelectionChanged;

            commuteEditInfo = ApplicationModel.Instance.CommuteEditInfo;

            ResetPivotItems();
        }

        /// <summary>
        /// Back navigation away from this page means it is leaving the stack, so the fresh-commute
        /// markers are dropped. Sync is always re-enabled here because OnNavigatedTo turned it off.
        /// </summary>
        private void OnNavigatedFrom(object sender, NavigationEventArgs e)
        {
            if (e.NavigationMode == NavigationMode.Back)
            {
                commuteEditInfo.FreshCreatedCommutes.Clear();
            }

            myRouteStorage.IsSyncAllowed = true;
        }

        private async void OnNavigatedTo(object sender, NavigationEventArgs e)
        {
            // MyRoute allows one thread to access back-end at a time. 
            // Synchronisation.SynchronizeAsync is an async method that uses the back-end. 
            // Cancel Sync so that only one thread will access back-end: a thread in charge of synchronisation.SynchronizeAsync.
            myRouteStorage.IsSyncAllowed = false;
           
            // Awaited before any storage reads below, so the rebuild does not run while a
            // synchronisation still holds the back-end.
            await myRouteStorage.CancelSynchronizeAsync();

            // The result is only passed on to the page-opened analytics event.
            bool openedFromLiveTile = MyRoutePageNavigationAction.RemoveBackEntriesIfFromLiveTile(e.Uri);

            // Returning with Back clears the current commute. A New navigation clears the fresh
            // Ids so a first open does not reorder the list. Other navigation modes leave both
            // untouched.
            if (e.NavigationMode == NavigationMode.Back)
            {
                ApplicationModel.Instance.CurrentCommuteId = null;
            }
            else if (e.NavigationMode == NavigationMode.New)
            {
                commuteEditInfo.FreshCreatedCommutes.Clear();
            }

            // ORed with IsNewPageInstance so that a freshly created page always builds its lists,
            // even if no edit navigation set the flag.
            setupOnNavigatedTo = setupOnNavigatedTo || commuteListPage.IsNewPageInstance;

            if (setupOnNavigatedTo)
            {
                SetupAllCommutesList();
                SetupCommuteAroundPivotItems(openedFromLiveTile);
            }

            setupOnNavigatedTo = false;

            // Only a new instance picks the initial pivot, so returning from the edit page keeps
            // the user's current selection.
            if (commuteListPage.IsNewPageInstance)
            {
                OpenInitialPivotItem();
            }
        }

        /// <summary>
        /// Terminates every pivot presenter once the page can no longer be navigated back to, then
        /// clears the list.
        /// </summary>
        private void OnRemovedFromJournal(object sender, JournalEntryRemovedEventArgs e)
        {
            foreach (var item in pivotItemPresenters)
            {
                item.Terminate();
            }

            pivotItemPresenters.Clear();
        }

        private void OnCommuteListBoxItemTapped(object sender, EventArgs e)
        {
            ICommuteListBoxItem item = (ICommuteListBoxItem)sender;
            OpenCommuteEditPage(item);
        }

        /// <summary>
        /// Manual creation leaves CommuteId untouched; the edit page is told through
        /// IsManualCreation to ignore it.
        /// </summary>
        private void OnCreateCommuteButtonClicked(object sender, EventArgs e)
        {
            setupOnNavigatedTo = true;
            commuteEditInfo.IsManualCreation = true;

            NavigationHelper.Navigate("/Pages/CommuteEditPage.xaml");
        }

        /// <summary>
        /// Asks for confirmation, and the first button means yes. Because the list shows only one
        /// commute of a reversed pair, deleting it also deletes its twin, so the hidden one does
        /// not reappear as a standalone item.
        /// </summary>
        private void OnDeleteClicked(object sender, RoutedEventArgs e)
        {
            ICommuteListBoxItem commuteItem = (ICommuteListBoxItem)sender;
            Dialog dialog = new Dialog()
            {
                Message = StringResources.WP_Drive_MyCommute_Confirmation_Delete,
                FirstButtonText = StringResources.wp7_drive_yes_btn_short,
                SecondButtonText = StringResources.wp7_drive_no_btn_short,
                CloseCallback = (closeReason) =>
                {
                    if (closeReason == CloseReason.FirstButton)
                    {
                        ICommute commuteToDelete = myRouteStorage.GetCommuteById(commuteItem.CommuteId);

                        // A twin is a commute whose start and end place Ids are swapped relative
                        // to the deleted one. Only the first match is deleted.
                        ICommute commuteToDeleteOtherWay = myRouteStorage.GetAllCommutes().FirstOrDefault(x => x.Start.Id == commuteToDelete.End.Id && x.End.Id == commuteToDelete.Start.Id);

                        if (commuteToDeleteOtherWay != null)
                        {
                            myRouteStorage.DeleteCommute(commuteToDeleteOtherWay);
                        }

                        myRouteStorage.DeleteCommute(commuteToDelete);

                        // Both views are rebuilt from storage after the deletion. The live-tile
                        // flag is false because this is not a page open.
                        SetupAllCommutesList();
                        SetupCommuteAroundPivotItems(false);

                        // Runs after every confirmed deletion, once the lists have been rebuilt.
                        favorites.CheckAndHandleAccountSynchronizationPossible();
                    }
                }
            };

            dialog.Show(this.Page as ApplicationPage);
        }

        private void OnEditClicked(object sender, RoutedEventArgs e)
        {
            ICommuteListBoxItem item = (ICommuteListBoxItem)sender;
            OpenCommuteEditPage(item);
        }

        /// <summary>
        /// Matches the selected pivot's content by reference to find its presenter, then starts
        /// traffic updates for that commute only.
        /// </summary>
        private void OnPivotSelectionChanged(object sender, PivotItem e)
        {
            ICommutePivotItemContentPresenter presenter =
                pivotItemPresenters.Where(x => x.PivotItemContent == e.Content)
                .FirstOrDefault();

            if (presenter != null)
            {
                presenter.StartUpdatingTraffic();
            }
        }

        /// <summary>
        /// Nothing is selected when the position is missing or unknown. The first suggested commute
        /// is selected and marked as suggested only if it has a pivot item. A suggestion that is
        /// not in commutesAround selects nothing. With no suggestion, the first enumerated pivot
        /// item is selected.
        /// </summary>
        private void OpenInitialPivotItem()
        {
            GeoCoordinate currentPosition = positioning.Position;

            if (currentPosition != null && !currentPosition.IsUnknown)
            {
                ICommute suggestedCommute = myRoute.SuggestCommutes(GeoHelper.ToNMAACoordinates(currentPosition), DateTime.Now.ToUnixTimestamp()).FirstOrDefault();

                if (suggestedCommute != null)
                {
                    if (commutesAround.ContainsKey(suggestedCommute.Id))
                    {
                        commuteListPage.SelectPivot(commutesAround[suggestedCommute.Id]);

                        ICommutePivotItemContentPresenter presenter =
                            pivotItemPresenters.Where(x => x.Commute.Id == suggestedCommute.Id)
                            .FirstOrDefault();

                        if (presenter != null)
                        {
                            presenter.IsSuggested = true;
                        }
                    }
                }
                else if (commutesAround.Count > 0)
                {
                    PivotItem firstPivotItem = commutesAround.FirstOrDefault().Value;
                    commuteListPage.SelectPivot(firstPivotItem);
                }
            }
        }

        /// <summary>
        /// Records which commute to edit and marks the return so NavigatedTo rebuilds the lists.
        /// </summary>
        private void OpenCommuteEditPage(ICommuteListBoxItem item)
        {
            setupOnNavigatedTo = true;
            commuteEditInfo.CommuteId = item.CommuteId;
            commuteEditInfo.IsManualCreation = false;

            NavigationHelper.Navigate("/Pages/CommuteEditPage.xaml");
        }

        /// <summary>
        /// The filter keeps a commute unless a reversed twin exists that was created earlier, or at
        /// the same time with a lower Id. Example: A-B at time 10 and B-A at time 20 leave only
        /// A-B. A commute whose start equals its end is kept, because it only matches itself. The
        /// query is lazy, so it is evaluated once by the loop and again by ToList.
        /// </summary>
        private void SetupAllCommutesList() 
        {
            List<uint> freshCreatedCommutesIds = commuteEditInfo.FreshCreatedCommutes;
            
            IList<ICommute> storedCommutes = myRouteStorage.GetAllCommutes();

            allElementsList = new List<UIElement>();

            bool isContainsFreshCommutesIds = freshCreatedCommutesIds != null && freshCreatedCommutesIds.Count > 0;

            // this is needed to remove the complementary commutes (e.g. A-B and B-A are created) even if BA has been created always after AB
            var commutesWithoutComplementary = storedCommutes.Where(x =>
                                                    !storedCommutes.Any(y => y.End.Id == x.Start.Id &&
                                                        y.Start.Id == x.End.Id &&
                                                        (x.CreatedTime > y.CreatedTime || (x.CreatedTime == y.CreatedTime && x.Id > y.Id))));
            
            foreach(ICommute commute in commutesWithoutComplementary)
            {
                // Fresh commutes are inserted at index 0 in turn, so they end up above the rest in
                // reverse enumeration order. Example: fresh Ids 5 then 7 are shown as 7, 5, then
                // the others.
                bool showOnTop = isContainsFreshCommutesIds && freshCreatedCommutesIds.Contains(commute.Id);
                SetupCommuteListBoxItem(commute, showOnTop);
            }

            commuteListPage.SetupAllCommuteItems(allElementsList);

            commutes = commutesWithoutComplementary.ToList();
        }

        private void SetupCommuteListBoxItem(ICommute commute, bool showOnTop)
        {
            ICommuteListBoxItem item;

            // A destination stored for the place is preferred for its titles. Otherwise the place
            // itself is converted.
            Destination startPoint = myRouteStorage.GetDestinationForPlace(commute.Start) ?? commute.Start.ToDriveDestination();
            Destination endPoint = myRouteStorage.GetDestinationForPlace(commute.End) ?? commute.End.ToDriveDestination();

            string commuteTitle = startPoint.AddressTitle + " - " + endPoint.AddressTitle;

            // Each item gets its own tap, edit and delete handlers. Tap and edit both open the
            // edit page.
            item = new Drive.Controls.CommuteListBoxItem()
                    {
                        CommuteId = commute.Id,
                        CommuteTitle = commuteTitle,
                        CommuteSubtitle = GetCommuteSubtitle(startPoint, endPoint),
                        Style = AppResources.Get<global::System.Windows.Style>("CommuteListBoxItemStyle")
                    };

            item.Tap += OnCommuteListBoxItemTapped;
            item.EditClick += OnEditClicked;
            item.DeleteClick += OnDeleteClicked;

            if (showOnTop) 
            { 
                allElementsList.Insert(0, item as UIElement);
            }
            else 
            { 
                allElementsList.Add(item as UIElement);
            }
        }

        /// <summary>
        /// Compares the Ids near the current position with the existing pivot items. The local
        /// commutesAround shadows the field, hence the explicit this. Pivots are rebuilt in storage
        /// order when the field is empty or any Id was added or removed. Example: existing {1, 2}
        /// and current {2, 3} give added [3] and removed [1], and the new map holds 2's old
        /// PivotItem and a new one for 3. An unknown position clears all pivots.
        /// </summary>
        private void SetupCommuteAroundPivotItems(bool openedFromLiveTile)
        {
            GeoCoordinate currentPosition = positioning.Position;

            if (currentPosition != null && !currentPosition.IsUnknown)
            {
                IList<ICommute> commutesAround = myRouteStorage.GetCommutesAround(currentPosition);

                List<uint> currentCommuteAroundIds = commutesAround.Select(a => a.Id).ToList();
                List<uint> addedCommutes = currentCommuteAroundIds.Except(this.commutesAround.Keys).ToList();
                List<uint> removedCommutes = this.commutesAround.Keys.Except(currentCommuteAroundIds).ToList();

                if (commuteListPage.IsNewPageInstance)
                {
                    // The open event is logged only for a new page instance, not for rebuilds
                    // after edits or deletions.
                    LogPageOpenedEvent(currentPosition, commutesAround.Count, openedFromLiveTile);
                }

                bool recreatePivotItemsNeeded = this.commutesAround.Count == 0 || addedCommutes.Count > 0 || removedCommutes.Count > 0;

                if (recreatePivotItemsNeeded)
                {
                    Dictionary<uint, PivotItem> commutesAroundDictionary = new Dictionary<uint, PivotItem>();

                    foreach (ICommute item in commutesAround)
                    {
                        // Ids that already have a pivot reuse it and keep their presenter. Only
                        // new Ids get a new content control, pivot item and presenter.
                        if (!this.commutesAround.ContainsKey(item.Id))
                        {
                            ICommutePivotItemContent content = new Drive.Controls.CommutePivotItemContent();
                        
                            // Add pivot item
                            PivotItem item2 = new PivotItem
                            {
                                Header = item.DestinationName,
                                Content = content,
                                Margin = new Thickness(0)
                            };

                            CommutePivotItemContentPresenter pivotItemContentPresenter = new CommutePivotItemContentPresenter(item, content);
                            pivotItemPresenters.Add(pivotItemContentPresenter);

                            commutesAroundDictionary.Add(item.Id, item2);
                        }
                        else
                        {
                            commutesAroundDictionary.Add(item.Id, this.commutesAround[item.Id]);
                        }
                    }

                    this.commutesAround = commutesAroundDictionary;
                    commuteListPage.PivotItems = this.commutesAround.Values.ToList();
                }
                else
                {
                    // in case only commute namings have changed, we need to update them to pivot items
                    PivotItem pivotItem;
                    // Same Id set, so the pivot items are kept and only their headers are
                    // refreshed from the current destination names.
                    foreach (ICommute commute in commutesAround)
                    {
                        if (this.commutesAround.TryGetValue(commute.Id, out pivotItem) && pivotItem != null)
                        {
                            pivotItem.Header = commute.DestinationName;
                        }
                    }
                }
            }
            else
            {
                ResetPivotItems();
            }
        }

        /// <summary>
        /// Any exception from the suggestion or analytics calls is caught and ignored, so logging
        /// cannot stop the pivot items from being built.
        /// </summary>
        private void LogPageOpenedEvent(GeoCoordinate currentPosition, int numCommutesAround, bool openedFromLiveTile)
        {
            try
            {
                ICommute commute = myRoute.SuggestCommutes(GeoHelper.ToNMAACoordinates(currentPosition), DateTime.Now.ToUnixTimestamp()).FirstOrDefault();
                // Counts the tracks of the first suggested commute, or 0 when there is no
                // suggestion or it has no track list.
                int suggestedTracksCount = (commute == null || commute.Tracks == null) ? 0 : commute.Tracks.Count;

                // Numbers are formatted with the invariant culture. The bool formats as True or
                // False.
                Dictionary<string, string> parameters = new Dictionary<string, string>() 
                    { 
                        { "CommutesAround", numCommutesAround.ToString(CultureInfo.InvariantCulture) }, 
                        { "SuggestedTracks", suggestedTracksCount.ToString(CultureInfo.InvariantCulture) },
                        { "OpenedFromLiveTile", openedFromLiveTile.ToString() }
                    };

                analytics.LogEvent("MC_OverviewOpened", 1, parameters);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Replaces the map with an empty one and gives the page an empty pivot list.
        /// </summary>
        private void ResetPivotItems()
        {
            this.commutesAround = new Dictionary<uint, PivotItem>();
            commuteListPage.PivotItems = commutesAround.Values.ToList();
        }

        /// <summary>
        /// Each side uses the most specific address part available, falling back to the
        /// destination's AddressTitle when that part is empty. Example: a blank street with
        /// district Downtown gives Downtown.
        /// </summary>
        private string GetCommuteSubtitle(Destination startPoint, Destination endPoint)
        {
            string startPointName = GetSubFromAddress(startPoint.Address);

            if (string.IsNullOrEmpty(startPointName))
            {
                startPointName = startPoint.AddressTitle;
            }

            string endPointName = GetSubFromAddress(endPoint.Address);

            if (string.IsNullOrEmpty(endPointName))
            {
                endPointName = endPoint.AddressTitle;
            }

            return startPointName + " - " + endPointName;
        }

        /// <summary>
        /// Checks street, district, county, city and then country, skipping blank or
        /// whitespace-only values. It returns an empty string when all are blank, which the caller
        /// treats as missing.
        /// </summary>
        private string GetSubFromAddress(Address address)
        {
            string returnString = "";

            if (!string.IsNullOrWhiteSpace(address.StreetName))
            {
                returnString = address.StreetName;
            }
            else if (!string.IsNullOrWhiteSpace(address.District))
            {
                returnString = address.District;
            }
            else if (!string.IsNullOrWhiteSpace(address.County))
            {
                returnString = address.County;
            }
            else if (!string.IsNullOrWhiteSpace(address.City))
            {
                returnString = address.City;
            }
            else if (!string.IsNullOrWhiteSpace(address.Country))
            {
                returnString = address.Country;
            }

            return returnString;
        }

        private ICommute GetCommuteFromItem(object sender)
        {
            FrameworkElement fe = sender as FrameworkElement;
            return fe.DataContext as ICommute;
        }

        #endregion
    }
}

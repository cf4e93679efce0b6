/*
 * Drives a page that shows the user's saved place collections, switching among sign-in, loading,
 * first-use, empty, list, places and sort layouts as the view model's PageState changes. The
 * constructor wires tray bindings, app bar items and list realization handlers, then
 * OnViewModelPropertyChanged routes each PageState change through UpdateStateFromViewModel, which
 * picks a visual state, resets the expandable panel and refreshes the app bar. While the list
 * scrolls, realized item containers are tracked so the topmost visible place can be saved with the
 * page state. On restore, the list scrolls back to that place once the restored collection's items
 * arrive. Leaving by Back clears the open collection and search results.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Navigation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using HERE.Account.Phone;
using CydeNo.Navigation.Mapper;
using CydeNo.Navigation;
using CydeNo.OneWorld;
using CydeNo.i18n;
using CydeNo.Services;
using CydeNo.Services.Entities;
using CydeNo.Services.Entities.Place;
using System.Device.Location;
using CydeNo.Extensions;
using CydeNo.UIComponents;
using CydeNo.UIComponents.Helper;
using CydeNo.UIComponents.LiveSight;
using static CydeNo.UIComponents.MapEngines.NMAA.AppLayers;
using CydeNo.UIComponents.Trends;
using CydeNo.UIProcess.ViewModels;
using CydeNo.UIProcess.Commands;
using CydeNo.UIComponents.InfoBubble.Data;
using Nokia.SnGAPI;
using Microsoft.Phone.Maps.Controls;
using HERE.Common.PhoneInterop;
using Colors = System.Windows.Media.Colors;
using HERE.Analytics;
using PlaceInfoBubbleData = CydeNo.UIComponents.InfoBubble.Data.PlaceInfoBubbleData;


namespace CydeNo.UIProcess
{
	public partial class CollectionsPage : ArPage
	{
        public const string PageUrl = "/CydeNo;component/UIProcess/CollectionsPage.xaml";

		private BindableApplicationBarMenuItem deleteCollectionMenuItem;
        private BindableApplicationBarMenuItem renameCollectionMenuItem;
        private LongListSelector longList;
        /// <summary>
        /// Maps each realized list item's data object to its container so
        /// GetFirstVisibleCollectedItem can read container positions; entries are added on
        /// realization and removed on unrealization.
        /// </summary>
        private Dictionary<object, ContentPresenter> visibleListItems = new Dictionary<object,ContentPresenter>();
		private ViewportControl viewPortControl;
		private CollectionsViewModel viewModel;
		/// <summary>
		/// Item nearest the top of the viewport, recomputed whenever an item is realized or
		/// unrealized, and saved in the state message by GetStateMessage.
		/// </summary>
		private SearchResult topmostCollectedItem;
		private BindableApplicationBarIconButton sortButton;

		/// <summary>
		/// Visual state names passed to PageStateManager; UpdateStateFromViewModel maps each
		/// CollectionsView value to one of them.
		/// </summary>
		private const string SignInState = "SignIn";
		private const string LoadingState = "Loading";
		private const string FtuState = "Ftu";
		private const string EmptyState = "Empty";
		private const string ListState = "List";
		private const string PlacesState = "Places";
		private const string SortState = "ChangeSort";

		public CollectionsPage()
            : base(AppBasePage.PageType.Context)
		{
			InitializeComponent();

			// The system tray's progress indicator, opacity and foreground color follow the view
			// model's sync progress properties.
			LayoutRoot.DataContext = viewModel;
			SetBinding (SystemTray.ProgressIndicatorProperty, new Binding("SyncProgressIndicator") { Source = viewModel });
			SetBinding (SystemTray.OpacityProperty, new Binding("ProgressIndicatorOpacity") { Source = viewModel });
			SetBinding (SystemTray.ForegroundColorProperty, new Binding("ProgressIndicatorForeground") { Source = viewModel });

			// The LongListSelector is looked up inside the expandable panel's body at run time; if
			// none is found, item tracking and scroll restore are skipped.
			longList = ExpandableComponent.BodyContent.FindUIElement(typeof(LongListSelector)) as LongListSelector;
			if (longList != null) {
				longList.ItemRealized += OnLongListItemRealized;
				longList.ItemUnrealized += OnLongListItemUnrealized;
			}
			// App bar setup waits until the expandable panel has loaded, because its
			// ApplicationBar is read there.
			ExpandableComponent.Loaded += OnExpandableComponentLoaded;

			// The sort button only switches the view model to the sort view; the chosen order is
			// applied in OnSortSelectionChanged. UpdateMenuItems adds the button to the bar the
			// first time it runs with a bar present.
			sortButton = new BindableApplicationBarIconButton {
				Text = viewModel.SortByString.ToLower(),
				IconUri = new Uri("/Images/icons/appbar.sort.png", UriKind.RelativeOrAbsolute),
				Command = new GenericCommand(() =>
				{
					viewModel.PageState = CollectionsView.SortView;
				}),
			};
			// Delete Collection button.
			deleteCollectionMenuItem = new BindableApplicationBarMenuItem
			{
				Text = LocalizedResourceStrings.MENU_ITEM_DELETECOLLECTION,
				Command = new DeleteCollectionCommand(ScbeService.Current, new CydeNo.UIComponents.MessageBoxAdapter(), viewModel)
			};
			// The rename and delete items are created once here and then inserted or removed by
			// UpdateMenuItems, depending on the open collection.
			renameCollectionMenuItem = new BindableApplicationBarMenuItem
			{
				Text = LocalizedResourceStrings.MENU_ITEM_RENAMECOLLECTION,
				Command = new RenameCollectionCommand(viewModel)
			};
            ListControl.ItemTappedCommand = new ShowCollectionDetailsCommand(viewModel);

			// The handler is attached before the first UpdateStateFromViewModel call, so every
			// later PageState change keeps the layout in step with this initial one.
			viewModel.PropertyChanged += OnViewModelPropertyChanged;
			UpdateStateFromViewModel();
		}

        #region Overrides

        protected override string PageTombStoneId
        {
            get
            {
                return "/CollectionsPage";
            }
        }

        protected override string PageUri
        {
            get
            {
                return PageUrl;
            }
        }

        protected override void HandlePageNavigationChanged(bool backStackWillBeCleared)
        {
            // Before the page's navigation changes, search results are cleared and the favorites
            // layer is switched off.
            PlacesHelper.ClearSearchResults(true);
            FavoritesLayer.SwitchMode(false);
            base.HandlePageNavigationChanged(backStackWillBeCleared);
        }

        protected override CydeNo.UIProcess.ViewModels.IArViewModel GetViewModel()
        {
            // Creates the view model on the first call and returns that same instance on every
            // later call.
            return viewModel ?? (viewModel = new CydeNo.UIProcess.ViewModels.CollectionsViewModel(ScbeService.Current, AccountManager.FtuService, AccountManager.AccountService));
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            if (e.NavigationMode == NavigationMode.Back)
            {
                // Returning from the edit-collection page: the collections first-use hint stays on
                // only if it was already on and the edit failed. The message is then cleared so it
                // is handled once.
                var editCollectionNavData = NavigationMessage.Current as EditCollectionNavigationMessage;
                if (editCollectionNavData != null)
                {
                    SettingsService.Current.ApplicationSettings.ShowCollectionsFTU = SettingsService.Current.ApplicationSettings.ShowCollectionsFTU && editCollectionNavData.IsFailed;
                    NavigationMessage.Current = null;
                }
                // Returning from the map with a place bubble that is not a favorite: when a
                // collection other than Recents is open, the bubble gets a new MarkerImage.
                var result = NavigationMessage.Current as MapNavigationMessage;
                var placeInfoBubbleData = result == null ? null : result.InfoBubbleData as PlaceInfoBubbleData;
                if (placeInfoBubbleData != null && placeInfoBubbleData.SearchResult != null && placeInfoBubbleData.SearchResult.IsFavorite == false)
                {
                    var currentCollection = viewModel.CurrentCollection;
                    if (currentCollection != null && !currentCollection.Equals(ScbeService.RecentsCollection))
                    {
                        placeInfoBubbleData.MarkerImage = new MarkerImage();
                    }
                }
                UpdateAppBar();
                viewModel.UpdateMapObjects();
                if (viewModel != null)
                {
                    viewModel.PageResumed();
                }
            }
            // On a fresh navigation, PageLoaded is deferred to the page's Loaded event so the view
            // model receives the page's NavigationService after load.
            if (e.NavigationMode == NavigationMode.New)
            {
				Loaded += OnPageLoaded;
			}
            if (SyncItem != null)
            {
                // The sync menu item is hidden in unsupported regions.
                SyncItem.IsVisible = !AccountManager.AccountService.IsUnsupportedRegion;
            }
            base.OnNavigatedTo(e);
		}

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            if (e.NavigationMode == NavigationMode.Back)
            {
                // Leaving by Back closes the open collection, so a later visit starts from the
                // collections list state the view model chooses.
                viewModel.CurrentCollection = null;
                PlacesHelper.ClearSearchResults(true);
            }
            base.OnNavigatedFrom(e);
        }

		protected override void OnBackKeyPress(CancelEventArgs e)
		{
			// A missing or already cancelled event is passed over untouched.
			if (e == null || e.Cancel)
				return;

			// Back is consumed in order: it first leaves the sort view for the places view.
			// Otherwise, outside AR map mode and unless the user has opened the panel, the view
			// model may handle the key itself; when it does, the panel is reset and navigation is
			// cancelled.
			if (viewModel.PageState == CollectionsView.SortView)
			{
				viewModel.PageState = CollectionsView.PlacesView;
				e.Cancel = true;
			}
			else if (InArMapMode == false)
			{
				if (!ExpandableComponent.IsUserInteracted || !ExpandableComponent.IsOpen)
				{
					if (viewModel.HandleBackKeyPress())
					{
						ResetExpandableComponent();
						e.Cancel = true;
					}
				}
			}
			// Only a key press nobody handled reaches the base page.
			if (e.Cancel)
				return;
            base.OnBackKeyPress(e);
        }

        protected override bool IsStateStorable(NavigationEventArgs e)
        {
            return AppUriMapper.IsAppStateStorable(e);
        }
        
        protected override bool IsStateRestorable()
        {
            // State is restorable only when the stored state is a CollectionsNavigationMessage.
            return Storage.GetState() is CollectionsNavigationMessage;
        }
        
		protected override NavigationMessage GetStateMessage()
        {
            // Saves the open collection, the panel state (null when there is no panel), AR map
            // mode and the topmost visible item.
            return new CollectionsNavigationMessage(viewModel.CurrentCollection, ExpandableComponent == null ? null : ExpandableComponent.SaveState(), new ArData { InArMapMode = InArMapMode }, topmostCollectedItem);
        }

        protected override void RestoreState()
        {
            base.RestoreState();
            var restoredNavigationMessage = NavigationMessage as CollectionsNavigationMessage;
            if (restoredNavigationMessage == null)
            {
                return;
            }
            // Scrolling can only happen once the list has items, so the restore waits for
            // CurrentCollectionUpdated; the handler is attached before the collection is set below
            // so that update is not missed.
            if (longList != null && restoredNavigationMessage.FirstVisibleCollectedItem != null)
            {
                viewModel.CurrentCollectionUpdated += OnCurrentCollectionUpdated;
            }
            viewModel.CurrentCollection = restoredNavigationMessage.CurrentCollection;
        }

        protected override void Cleanup()
        {
            // Detaches each handler this page attached to its panel, app bar, list and view model.
            base.Cleanup();
            if (ExpandableComponent != null)
            {
                ExpandableComponent.Loaded -= OnExpandableComponentLoaded;
                ExpandableComponent.MinimizedApplicationBar.Loaded -= OnExpandableComponentAppBarLoaded;
            }
            Loaded -= OnPageLoaded;
            if (longList != null)
            {
                longList.ItemRealized -= OnLongListItemRealized;
                longList.ItemUnrealized -= OnLongListItemUnrealized;
            }
            if (viewModel == null)
            {
                return;
            }
            viewModel.PropertyChanged -= OnViewModelPropertyChanged;
            viewModel.CurrentCollectionUpdated -= OnCurrentCollectionUpdated;
        }
        
        #endregion

        #region Private Methods
        
        private void OnPageLoaded(object sender, RoutedEventArgs e)
		{
			// One-shot: the handler removes itself so PageLoaded runs once per fresh navigation.
			Loaded -= OnPageLoaded;
            viewModel.PageLoaded(NavigationService);
		}

        private void OnExpandableComponentLoaded(object sender, RoutedEventArgs e)
        {
            // One-shot setup. The sync item goes in at index 0, which is where UpdateMenuItems
            // looks for it when placing rename and delete.
            ExpandableComponent.Loaded -= OnExpandableComponentLoaded;
            ExpandableComponent.ShowApplicationBar = true;
            var appBar = ExpandableComponent.ApplicationBar;
            var menuItems = appBar != null ? appBar.MenuItems : null;
            if (menuItems != null && !AccountManager.AccountService.IsUnsupportedRegion)
            {
                menuItems.Insert(0, new BindableApplicationBarMenuItem { Text = LocalizedResourceStrings.WPMAPS_APPBARMENU_SYNC, Command = viewModel.SyncCommand });
            }
            // The panel opens by default. A MapListNavigationMessage whose panel data says closed
            // keeps it closed, and SetOpen is called only when the current state differs.
            bool isOpen = true;
            {
                var msg = NavigationMessage as MapListNavigationMessage;
            	if (msg != null)
            	{
            	    isOpen = msg.ExpandableComponentData == null || msg.ExpandableComponentData.IsOpen;
            	}
            	if (ExpandableComponent.IsOpen != isOpen)
            	{
            	    ExpandableComponent.SetOpen(isOpen, true);
            	}
            }
        }

		private void OnAddButtonClicked(object sender, EventArgs e)
		{
			// From the first-use view, the new collection gets the default name and asks for
			// favorite migration; from any other view, no name is preset.
			var isFtuState = viewModel.PageState == CollectionsView.FtuView;
			NavigationMessage.Current = new EditCollectionNavigationMessage (true) 
			{
				IsFavoriteMigrationRequired = isFtuState,
				InputText = isFtuState ? LocalizedResourceStrings.COLLECTIONS_DEFAULTNAME : null,
			};
			NavigationService.Navigate (new Uri ("/CydeNo;component/UIProcess/EditCollectionPage.xaml", UriKind.Relative));
		}

		private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if(args.PropertyName == "PageState")
			{
				// The visual update runs through Dispatcher.EnsureSync because it changes UI
				// elements.
				Dispatcher.EnsureSync(UpdateStateFromViewModel);
			}
			if (args.PropertyName == "CurrentCollection")
			{
				// Rename, delete and sort availability depend on which collection is open.
				UpdateMenuItems();
			}
		}

		private void OnCurrentCollectionUpdated(object sender, EventArgs e)
		{
            // Unsubscribes when there is no saved message, or once ItemsSource is set, so the
            // scroll restore runs at most once. While ItemsSource is still null it stays attached
            // for the next update.
            CollectionsNavigationMessage msg = NavigationMessage as CollectionsNavigationMessage;
            if (msg == null)
            {
                viewModel.CurrentCollectionUpdated -= OnCurrentCollectionUpdated;
                return;
            }
            if (longList.ItemsSource == null)
            {
                return;
            }
            viewModel.CurrentCollectionUpdated -= OnCurrentCollectionUpdated;
            if (msg.FirstVisibleCollectedItem == null)
            {
                return;
            }
            // Items come grouped by key. The list scrolls to the first item in any group equal to
            // the saved one, and does nothing if none matches.
            foreach (var entry in longList.ItemsSource)
            {
                var keyGroup = entry as AlphaKeyGroup<SearchResult>;
                if (keyGroup == null)
                {
                    continue;
                }
                foreach (var placeCollectionItem in keyGroup.Where(item => item != null && item.Equals(msg.FirstVisibleCollectedItem)))
                {
                    longList.ScrollTo(placeCollectionItem);
                    return;
                }
            }
        }

        private void OnLongListItemRealized(object sender, ItemRealizationEventArgs e)
        {
            if (e.ItemKind == LongListSelectorItemKind.Item)
            {
                object item = e.Container.DataContext;
                // The indexer overwrites an existing entry, so realizing the same item twice does
                // not throw.
                visibleListItems[item] = e.Container;
                topmostCollectedItem = GetFirstVisibleCollectedItem();
            }
        }

        private void OnLongListItemUnrealized(object sender, ItemRealizationEventArgs e)
        {
            if (e.ItemKind == LongListSelectorItemKind.Item)
            {
                object item = e.Container.DataContext;
                visibleListItems.Remove(item);
                topmostCollectedItem = GetFirstVisibleCollectedItem();
            }
        }

        private SearchResult GetFirstVisibleCollectedItem()
        {
            // Among tracked containers whose bottom edge (Canvas.Top plus ActualHeight) lies below
            // the viewport top, picks the one whose top is closest to it. Example: viewport top
            // 220; A at 100 with height 100 ends at 200 and is dropped; B at 200 is 20 away; C at
            // 300 is 80 away; B wins. With no match, FirstOrDefault yields a null key, so the
            // result is null.
            viewPortControl = longList.FindUIElement(typeof(ViewportControl)) as ViewportControl;
            if (viewPortControl == null)
            {
                return null;
            }
            double offset = viewPortControl.Viewport.Top;
            return visibleListItems.Where(x => ((double)x.Value.GetValue(Canvas.TopProperty)) + x.Value.ActualHeight > offset)
                .OrderBy(x => Math.Abs((double)x.Value.GetValue(Canvas.TopProperty) - offset)).FirstOrDefault().Key as SearchResult;
        }

		private void UpdateStateFromViewModel()
		{
			switch(viewModel.PageState) 
			{
			case CollectionsView.SignInView:
                UpdateVisualState(SignInState);
                break;
			
			case CollectionsView.LoadingView:
                UpdateVisualState(LoadingState);
			    break;

			case CollectionsView.FtuView:
                UpdateVisualState(FtuState);
			    break;

			case CollectionsView.EmptyView:
                UpdateVisualState(EmptyState);
			    break;

			case CollectionsView.CollectionsListView:
                UpdateVisualState(ListState);
			    break;

			case CollectionsView.PlacesView:
                UpdateVisualState(PlacesState);
			    break;

			case CollectionsView.SortView:
                UpdateVisualState(SortState);
			    break;
			}

			// Every state except sign-in clears the user-interaction flag and reopens the panel.
			if(viewModel.PageState != CollectionsView.SignInView)
			{
				ResetExpandableComponent();
			}

			UpdateAppBar();
		}

		private void UpdateVisualState(string newState)
		{
			// The sign-in view uses no page transitions. Every other view slides up and fades in
			// on arrival, and slides down and fades out on leaving, in both navigation directions.
			if (viewModel.PageState == CollectionsView.SignInView)
			{
				TransitionService.SetNavigationInTransition(this, null);
				TransitionService.SetNavigationOutTransition(this, null);
			}
			else
			{
				var forwardTransition = new SlideTransition { 
					Mode = SlideTransitionMode.SlideUpFadeIn 
				};
				var backwardTransition = new	SlideTransition { 
					Mode = SlideTransitionMode.SlideDownFadeOut 
				};

				TransitionService.SetNavigationInTransition(this, 
					new NavigationInTransition
					{
						Backward = forwardTransition,
						Forward = forwardTransition
					});
				TransitionService.SetNavigationOutTransition(this, 
					new NavigationOutTransition
					{
						Backward = backwardTransition,
						Forward = backwardTransition
					});
			}
            // The shared map control is changed only while this page is current: visible in the
            // sign-in view, collapsed otherwise.
            if (Application.Current.GetCurrentPage() == this)
            {
                MapService.Current.MapControl.Visibility = viewModel.PageState == CollectionsView.SignInView ? Visibility.Visible : Visibility.Collapsed;
            }
			Deployment.Current.Dispatcher.EnsureSync(
				() => 
				{
					PageStateManager.TransitionToState(this, ArPageLayoutRoot, LayoutRoot, newState, false); 
				});
		}

		private void UpdateAppBar()
		{
			// In the sign-in view the minimized panel bar is refreshed; otherwise the page AppBar
			// is. A bar that is not loaded yet gets a one-shot Loaded handler that calls back into
			// this method. Handlers are removed before being added, so repeated calls never
			// subscribe twice.
			if(viewModel.PageState == CollectionsView.SignInView)
			{
				ExpandableComponent.ShowApplicationBar = true;
				if(ExpandableComponent.MinimizedApplicationBar.IsLoaded)
				{
					ExpandableComponent.MinimizedApplicationBar.UpdatePage();
					return;
				}
				if(!AppBar.IsLoaded)
				{
					AppBar.Loaded -= OnAppBarLoaded;
					AppBar.Loaded += OnAppBarLoaded;
				}
				ExpandableComponent.MinimizedApplicationBar.Loaded -= OnExpandableComponentAppBarLoaded;
				ExpandableComponent.MinimizedApplicationBar.Loaded += OnExpandableComponentAppBarLoaded;
			}
			else
			{
				if(AppBar.IsLoaded)
				{
					AppBar.UpdatePage();
					return;
				}
				AppBar.Loaded -= OnAppBarLoaded;
				AppBar.Loaded += OnAppBarLoaded;
				if(!ExpandableComponent.MinimizedApplicationBar.IsLoaded)
				{
					ExpandableComponent.MinimizedApplicationBar.Loaded -= OnExpandableComponentAppBarLoaded;
					ExpandableComponent.MinimizedApplicationBar.Loaded += OnExpandableComponentAppBarLoaded;
				}
			}			
		}

		private void OnAppBarLoaded(object sender, RoutedEventArgs e)
		{
			AppBar.Loaded -= OnAppBarLoaded;
			UpdateAppBar();
		}

		private void OnExpandableComponentAppBarLoaded(object sender, RoutedEventArgs e)
		{
			ExpandableComponent.MinimizedApplicationBar.Loaded -= OnExpandableComponentAppBarLoaded;
			UpdateAppBar();
		}

		private void UpdateMenuItems()
		{
			// The sort button is disabled when no collection or the Recents collection is open;
			// rename and delete appear only for collections with a positive Id.
			var currentCollection = viewModel.CurrentCollection;
            var appBar = ExpandableComponent.ApplicationBar;
            var appBarButtons = appBar != null ? appBar.Buttons : null;
            if (appBarButtons != null && !appBarButtons.Contains(sortButton))
            {
                appBarButtons.Add(sortButton);
                ExpandableComponent.ApplicationBar.Mode = ApplicationBarMode.Default;
            }
			if (currentCollection == null)
			{
				sortButton.IsEnabled = false;
				return;
			}
			if (currentCollection.Equals(ScbeService.RecentsCollection))
			{
				sortButton.IsEnabled = false;
			}
			else
			{
				sortButton.IsEnabled = true;
			}
            var menuItems = appBar != null ? appBar.MenuItems : null;
			if (menuItems == null)
			{
				return;
			}
			// Both items are removed first, so they are never duplicated and do not remain for a
			// collection that should not have them.
			menuItems.Remove(deleteCollectionMenuItem);
            menuItems.Remove(renameCollectionMenuItem);
			
			// A collection with an Id of zero or less gets neither rename nor delete.
			if (currentCollection.Id <= 0)
			{
				return;
			}
            // Inserting delete and then rename after the sync item, or first when there is none yet,
            // gives the order: sync, rename, delete.
            var firstMenuItem = menuItems.Count > 0 ? menuItems[0] as BindableApplicationBarMenuItem : null;
            var insertIndex = firstMenuItem != null && firstMenuItem.Command is SyncCommand ? 1 : 0;
            menuItems.Insert(insertIndex, deleteCollectionMenuItem);
            menuItems.Insert(insertIndex, renameCollectionMenuItem);
		}

		private void ResetExpandableComponent()
		{
			if(ExpandableComponent == null)
				return;

			ExpandableComponent.IsUserInteracted = false;
			// The panel is opened only when closed; an open panel is left as it is.
			if (!ExpandableComponent.IsOpen)
			{
				ExpandableComponent.SetOpen(true, true, false, false, false, true);
			}
		}

		private void OnSortSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (viewModel.PageState == CollectionsView.SortView)
			{
				// Only in the sort view: the first newly selected value becomes the sort order,
				// and the page returns to the places view.
				viewModel.CollectionSortOrder = (CollectionsSortBy)e.AddedItems[0];
				viewModel.PageState = CollectionsView.PlacesView;
			}
		}
        #endregion
	}
}

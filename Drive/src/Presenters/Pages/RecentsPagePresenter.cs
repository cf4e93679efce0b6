/*
 * Drives the recent-destinations list page. Setup wires the page's events to handlers, and each
 * navigation to the page reloads recents storage into an observable collection that becomes the
 * page's items source. Tapping an item hands its destination to the shared open action or, while
 * commute editing is active, to the commute location flow. A long-press menu toggles the favorite,
 * deletes the entry or pins it to Start. The favorite and delete handlers work on the collection,
 * so it must have been loaded by OnNavigatedTo before they run.
 */
namespace Drive.Presenters.Pages
{
	using System;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Navigation;
	using Common.Assets.i18n;
	using Drive.Controls.Toolkit;
	using CommonActions;
	using Entities;
	using FrameworkExtensions;
	using HERE.Account.Phone;
	using Model;
	using Model.Interfaces;
	using Drive.Pages.Interfaces;
	using Services;
	using Services.Interfaces;
	using Utils;

	public class RecentsPagePresenter : ApplicationPagePresenter
	{
		private IRecentsPage recentsPage;
		private IFavoritesService favoritesService;
		private IRecentDestinationsDB recentsService;
		private IAppSettingsService appSettings;
		private IAnalyticsService analytics;
		private IApplicationModel applicationModel;
		/// <summary>
		/// Captured once in Setup. Its IsCommuteEditMode flag is read on every tap, so changes to
		/// this object take effect but a replacement CommuteEditInfo on the model does not.
		/// </summary>
		private CommuteEditInfo commuteEditInfo;
		/// <summary>
		/// Bound to the page as ItemsSource. It is edited in place so that the bound list follows
		/// favorite and delete changes.
		/// </summary>
		private ObservableCollection<Destination> recents;

		public override void Setup(IPage page)
		{
			recentsPage = page as IRecentsPage;
			favoritesService = ApplicationContext.Services.FavoritesService;
			recentsService = ApplicationContext.Services.RecentsStorage;
			appSettings = ApplicationContext.Services.AppSettings;
			analytics = ApplicationContext.Services.Analytics;
			applicationModel = ApplicationModel.Instance;

			recentsPage.NavigatedTo += OnNavigatedTo;
			recentsPage.NavigatedFrom += OnNavigatedFrom;
			recentsPage.BackKeyPress += OnBackKeyPress;
			// A description tap forces route calculation; an icon tap does not.
			recentsPage.ListItemDescriptionTap += (sender, e) => this.OpenDestination(sender, true);
			recentsPage.ListItemIconTap += (sender, e) => this.OpenDestination(sender, false);

			recentsPage.MenuOpened += OnMenuOpened;
			recentsPage.AddRemoveClicked += OnAddRemoveClicked;
			recentsPage.DeleteClicked += OnDeleteClicked;
			recentsPage.PinToStartClicked += OnPinToStartClicked;

			this.commuteEditInfo = this.applicationModel.CommuteEditInfo;
		}

		private void OpenDestination(object sender, bool forceRouteCalculation)
		{
			Destination destination = GetDestination(sender);

			// In commute edit mode the tap picks a commute location instead of opening the
			// destination normally.
			if (this.commuteEditInfo.IsCommuteEditMode)
			{
				if (forceRouteCalculation)
				{
					SelectCommuteLocationAction.SelectLocationAndNavigateNext(destination);
				}
				else
				{
					// Just navigate back to the commute editor passing the selected destination
					OpenDestinationAction.OpenDestination(destination, false, this.recents);
				}

				// Returning here skips the analytics event, so only normal selections are logged.
				return;
			}

			OpenDestinationAction.OpenDestination(destination, forceRouteCalculation, this.recents);
			this.analytics.LogEvent("destination_select_recents", 0);
		}

		private void LoadRecents()
		{
			// Rebuilt on every navigation so entries added elsewhere appear. The page is rebound
			// to the new instance.
			this.recents = new ObservableCollection<Destination>(this.recentsService.GetRecents());
			recentsPage.ItemsSource = this.recents;
		}

		private void OnNavigatedTo(object sender, NavigationEventArgs e)
		{
			LoadRecents();

			// Saved state is restored after the reload so that it applies to the freshly bound
			// list.
			if (recentsPage.ComingBackFromTombstoning)
			{
				recentsPage.LoadStateFrom(recentsPage.PageState);
			}
		}

		private void OnNavigatedFrom(object sender, NavigationEventArgs e)
		{
			recentsPage.SaveStateTo(recentsPage.PageState);
		}

		private void OnBackKeyPress(object sender, CancelEventArgs e)
		{
			// Leaving with the back key resets the shared destination selection on the application
			// model.
			ApplicationModel.Instance.SelectedDestinationIndex = 0;
			ApplicationModel.Instance.CurrentDestinations = null;
		}

		private void OnMenuOpened(object sender, RoutedEventArgs e)
		{
			var menu = sender as ContextMenu;
			var destination = menu.DataContext as Destination;

			// Menu entries are found by position: index 0 is the favorite toggle and index 2 the
			// pin entry. The menu must have at least three items in that order.
			var firstItem = menu.Items[0] as MenuItem;
			if (firstItem != null)
			{
				// The label offers removal when the destination is already a favorite, and saving
				// otherwise.
				string favText = FavoritesHelper.IsFavorite(this.favoritesService, destination) ?
					StringResources.wp7_drive_Favorites_MenuEntry_Remove : StringResources.wp7_drive_save_to_favourites_longpressitem;
				firstItem.Header = favText;
			}

			var pinToScreenItem = menu.Items[2] as MenuItem;
			if (pinToScreenItem != null)
			{
				// Disabled once the destination is pinned, so it cannot be pinned again from here.
				pinToScreenItem.IsEnabled = !DestinationPinner.IsDestinationPinned(destination);
			}
		}

		private void OnAddRemoveClicked(object sender, RoutedEventArgs e)
		{
			Destination itemDest = GetDestination(sender);

			if (FavoritesHelper.IsFavorite(this.favoritesService, itemDest))
			{
				this.favoritesService.Remove(itemDest);
			}
			else
			{
				this.favoritesService.Add(itemDest);
			}

			// Finds the entry by reference and assigns it back at the same index. The
			// ObservableCollection then raises a replace notification, and the bound row re-reads
			// its favorite state. If no reference matches, nothing is replaced.
			int itemIdx = 0;
			foreach (Destination item in this.recents)
			{
				if(item == itemDest)
				{
					// NOTE: This is a hack to make a 2 way binding work forward.
					this.recents[itemIdx] = itemDest;
					break;
				}
				itemIdx++;
			}

			// When account synchronization is not possible, sign-in is offered, with a flag
			// telling whether an account is already signed in. Otherwise a sync runs only when the
			// app is online and the token is valid.
			if (this.favoritesService.CheckAndHandleAccountSynchronizationPossible() == false)
			{
				try
				{
					AccountManager.ShowSignIn(
						ApplicationContext.Services.HereAccount.SignedInAccount != null,
						NavigationHelper.NavigationService);
				}
				catch (System.Exception)
				{
					// AccountManager throws System.Exception which does not seem to be avoidable
					return;
				}
			}
			else if (this.appSettings.Online
					&& (ApplicationContext.Services.HereAccount.IsSignedInWithValidToken))
			{
				this.favoritesService.Syncronize();
			}
		}

		private void OnDeleteClicked(object sender, RoutedEventArgs e)
		{
			// Deletion needs confirmation; only the first (yes) button removes the entry.
			var dialog = new Dialog
			{
				FirstButtonText = StringResources.wp7_drive_yes_btn_short,
				SecondButtonText = StringResources.wp7_drive_no_btn_short,
				Message = StringResources.wp7_drive_Longpress_Delete,
				CloseCallback = closeReason =>
				{
					if (closeReason == CloseReason.FirstButton)
					{
						// sender is captured by the callback, so the destination is read when the
						// dialog closes.
						Destination itemDest = GetDestination(sender);
						var recentDB = new RecentDestinationsDB();
						// Removed from storage first, then from the bound collection. The scroll
						// buttons are refreshed because the list got shorter.
						recentDB.Remove(itemDest);
						this.recents.Remove(itemDest);
						recentsPage.UpdateScrollButtons();
					}
				}
			};

			recentsPage.ShowDialog(dialog);
		}

		private void OnPinToStartClicked(object sender, RoutedEventArgs e)
		{
			var item = sender as MenuItem;
			var menu = item.Parent as ContextMenu;
			menu.FinalizeBackgroundResizeStoryboard();

			Destination destination = GetDestination(sender);
			DestinationPinner.PinDestination(destination);
			
			this.analytics.LogEvent("PinToStart", 1, "Description", "Recent_pinned");
		}

		/// <summary>
		/// sender must be a FrameworkElement. The result is null when its DataContext is not a
		/// Destination.
		/// </summary>
		private static Destination GetDestination(object sender)
		{
			var item = sender as FrameworkElement;
			return item.DataContext as Destination;
		}
	}
}

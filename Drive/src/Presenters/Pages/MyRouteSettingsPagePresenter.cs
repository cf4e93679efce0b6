/*
 * Presenter for the commute settings page: the enable toggle, the pin-to-start link and auto sync.
 * It keeps a working copy of the enabled flag. The copy is loaded from settings on forward
 * arrivals, taken from PageState on Back arrivals and written to settings on every toggle. Each
 * arrival also refreshes the pin link from the actual tile, turns auto sync off when no account
 * exists and pushes the account flags to the page. Scroll position is saved on leaving and
 * restored after tombstoning.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using Drive.FrameworkExtensions;
using Drive.Model;
using Drive.Pages.Interfaces;
using Drive.Services.Interfaces;
using Drive.Utils;
using System.Net.NetworkInformation;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Controls;
using Drive.Common.Utils;
using Drive.Common.Controls;
using Drive.Common.Assets.i18n;
using HERE.Account.Phone;
using HERE.Account;

namespace Drive.Presenters.Pages
{
	public class MyRouteSettingsPagePresenter : ApplicationPagePresenter
	{
		private IMyRouteSettingsPage myRouteSettingsPage;
		private IAppSettingsService appSettings;
		private IAnalyticsService analytics;
		private IAccountService accountService;
		private IFtuService ftuService;

		/// <summary>
		/// Working copy of the enabled flag, written to appSettings on each toggle and stored in
		/// PageState on forward departures.
		/// </summary>
		private bool myRouteUserEnabled;

		public override void Setup(IPage page)
		{
			appSettings = ApplicationContext.Services.AppSettings;
			analytics = ApplicationContext.Services.Analytics;
			accountService = ApplicationContext.Services.HereAccount;
			ftuService = ApplicationContext.Services.Ftu;

			myRouteSettingsPage = (IMyRouteSettingsPage)page;
			myRouteSettingsPage.NavigatedTo += OnNavigatedTo;
			myRouteSettingsPage.NavigatedFrom += OnNavigatedFrom;
			myRouteSettingsPage.OrientationChanged += OnOrientationChanged;
			myRouteSettingsPage.UserEnabledItemClick += OnUserEnabledItemClicked;
			myRouteSettingsPage.PinToStartLinkTap += OnPinToStartLinkTapped;
			myRouteSettingsPage.AutoSyncItemClick += OnAutoSyncItemClick;
		}

		private void OnAutoSyncItemClick(object sender, RoutedEventArgs e)
		{
			// With a valid token this is a plain toggle; otherwise the setting is forced on and
			// sign-in is shown, but the page value is left as is until the next OnNavigatedTo,
			// which turns the setting back off if there is still no account.
			if (accountService.IsSignedInWithValidToken)
			{
				// Toggle with user signed in
				appSettings.IsAutoSyncEnabled = !appSettings.IsAutoSyncEnabled;
				myRouteSettingsPage.IsAutoSyncEnabled = appSettings.IsAutoSyncEnabled;
			}
			else
			{
				// user might not be logged in, but wants to activate his commutes in the cloud.
				// since he is logged out than, this will result in a "Value is on" value in the list
				appSettings.IsAutoSyncEnabled = true;
				try
				{
					// The argument tells ShowSignIn whether an account is already stored;
					// exceptions from it are caught and ignored.
					AccountManager.ShowSignIn(accountService.SignedInAccount != null, NavigationHelper.NavigationService);
				}
				catch(Exception) { }
			}
		}

		private void OnPinToStartLinkTapped(object sender, EventArgs e)
		{
			// Tile presence picks both the action and the analytics label, so the link works as a
			// toggle: no tile adds one, an existing tile removes it.
			if (MyRouteTileHelper.FindCommuteTile() == null)
			{
				analytics.LogEvent("MC_SETTING_PIN_TO_START", 0, "Action", "Added");
				LiveTileHelper.CreateEmptyTile();
			}
			else
			{
				analytics.LogEvent("MC_SETTING_PIN_TO_START", 0, "Action", "Removed");
				MyRouteTileHelper.RemoveCommuteTile();
			}

			UpdatePinToStartLinkText();
		}

		private void OnUserEnabledItemClicked(object sender, RoutedEventArgs e)
		{
			myRouteUserEnabled = !myRouteUserEnabled;
			// The setting is saved before the page is updated, so the tile refresh in
			// SaveMyRouteEnabled already uses the new value.
			SaveMyRouteEnabled();
			UpdateUserEnabledState(myRouteUserEnabled);
		}

		private void OnNavigatedTo(object sender, NavigationEventArgs e)
		{
			// Forward arrivals reload from appSettings; Back arrivals reuse the PageState value; a
			// Back arrival without that key keeps whatever the field already holds.
			if (e.NavigationMode != NavigationMode.Back)
			{
				SetupInitialPageValues();
			}
			else if (myRouteSettingsPage.PageState.ContainsKey("myRouteUserEnabled"))
			{
				myRouteUserEnabled = (bool)myRouteSettingsPage.PageState["myRouteUserEnabled"];
				UpdateUserEnabledState(myRouteUserEnabled);
			}

			UpdatePinToStartLinkText();

			// Auto sync cannot stay on without an account, so the setting is cleared before it is
			// shown on the page.
			if (accountService.SignedInAccount == null)
			{
				appSettings.IsAutoSyncEnabled = false;
			}
	
			myRouteSettingsPage.IsAutoSyncEnabled = appSettings.IsAutoSyncEnabled;
			myRouteSettingsPage.IsSignedIn = accountService.SignedInAccount != null;
			myRouteSettingsPage.IsSignInPossible = !accountService.IsUnsupportedRegion;

			if (myRouteSettingsPage.ComingBackFromTombstoning)
			{
				myRouteSettingsPage.PageScrollableContainer.LoadStateFrom(myRouteSettingsPage.PageState);
			}
		}

		private void OnNavigatedFrom(object sender, NavigationEventArgs e)
		{
			// Only forward departures store the flag, which a later Back arrival reads in
			// OnNavigatedTo.
			if (e.NavigationMode != NavigationMode.Back)
			{
				myRouteSettingsPage.PageState["myRouteUserEnabled"] = myRouteUserEnabled;
			}

			myRouteSettingsPage.PageScrollableContainer.SaveStateTo(myRouteSettingsPage.PageState);
		}

		private void SaveMyRouteEnabled()
		{
			appSettings.MyRouteUserEnabled = myRouteUserEnabled;
			// The live tile update follows the settings write, so it runs against the new value.
			LiveTileHelper.UpdateLiveTile(true);
		}

		private void OnOrientationChanged(object sender, OrientationChangedEventArgs e)
		{
			myRouteSettingsPage.PageScrollableContainer.Orientation = e.Orientation;
		}

		private void SetupInitialPageValues()
		{
			myRouteUserEnabled = appSettings.MyRouteUserEnabled;
			UpdateUserEnabledState(myRouteUserEnabled);
		}

		private void UpdateUserEnabledState(bool userEnabled)
		{
			myRouteSettingsPage.UserEnabledItemValue = userEnabled;
			if (userEnabled)
			{
				myRouteSettingsPage.UserEnabledStateText = StringResources.WP_Drive_MyCommute_Activated;
				// Only the activated explanation goes through FwUtils.ReplaceBreakTags; the
				// deactivated text is used as it is.
				myRouteSettingsPage.UserUserEnabledExplanationText = FwUtils.ReplaceBreakTags(StringResources.WP_Drive_MyCommute_Activated_1);
			}
			else
			{
				myRouteSettingsPage.UserEnabledStateText = StringResources.WP_Drive_MyCommute_Deactivated;
				myRouteSettingsPage.UserUserEnabledExplanationText = StringResources.WP_Drive_MyCommute_Deactivated_1;
			}
		}

		private void UpdatePinToStartLinkText()
		{
			// Pinned state is looked up from the tiles each time rather than cached, so it
			// reflects pins and unpins made anywhere.
			bool tilePinned = MyRouteTileHelper.FindCommuteTile() != null;
			myRouteSettingsPage.SetupPinToStartLink(tilePinned);
		}
	}
}

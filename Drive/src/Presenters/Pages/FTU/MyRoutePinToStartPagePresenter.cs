/*
 * Presenter for the last setup step, which offers to pin the commute tile. Setup may prompt for
 * sign-in, then marks setup as done, logs MC_FTU_FINISHED and clears the back stack. Each arrival
 * either sends a Back navigation on to the default page, when pinning is already done, or builds a
 * fake tile preview from sample data. The pin button records pinning as done and creates an empty
 * tile when no commute tile exists. Depending on that tile and the OS version, it then navigates
 * to the default page.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using Drive.Common.Assets.i18n;
using Drive.Common.Controls;
using Drive.Entities;
using Drive.FrameworkExtensions;
using Drive.Model;
using Drive.Pages.Interfaces.FTU;
using Drive.Services;
using Drive.Services.Interfaces;
using Drive.Utils;
using HERE.Account.Phone;
using Drive.Common.Utils;

namespace Drive.Presenters.Pages.FTU
{
	public class MyRoutePinToStartPagePresenter : ApplicationPagePresenter
	{
		private IMyRoutePinToStartPage myRoutePinToStartPage;
		private IAppSettingsService appSettings;
		private IAnalyticsService analytics;

		public override void Setup(IPage page)
		{
			analytics = ApplicationContext.Services.Analytics;
			myRoutePinToStartPage = (IMyRoutePinToStartPage)page;
			myRoutePinToStartPage.NavigatedTo += OnNavigatedTo;
			myRoutePinToStartPage.PinToStartButtonClick += OnPinToStartButtonClicked;
			myRoutePinToStartPage.PageTitle = ApplicationService.ProductNameCapital;

			appSettings = ApplicationContext.Services.AppSettings;

			// Sign-in is prompted only when setup is not yet done, an account is stored, and its
			// token is not valid; because setup is marked done just below, later Setup calls skip
			// this prompt.
			if (!appSettings.MyRouteFTUSetupDone && !AccountManager.AccountService.IsSignedInWithValidToken && AccountManager.AccountService.SignedInAccount != null)
			{
				try
				{
					// Any exception from the sign-in prompt is caught and ignored, so Setup always
					// goes on to mark setup as finished.
					AccountManager.ShowSignIn(true, NavigationHelper.NavigationService);
				}
				catch (Exception) { }
			}

			appSettings.MyRouteFTUSetupDone = true;
			analytics.LogEvent("MC_FTU_FINISHED");

			NavigationHelper.RemoveAllBackEntries();
		}

		private void OnNavigatedTo(object sender, NavigationEventArgs e)
		{
			if (appSettings.MyRouteFTUPinToStartDone)
			{
				// Only a Back arrival is forwarded to the default page; a forward arrival after
				// pinning leaves this page shown.
				if (e.NavigationMode == NavigationMode.Back)
				{
					NavigationHelper.NavigateToDefault(myRoutePinToStartPage.Uri);
				}
			}
			else
			{
				// Building the preview tile is handed to Deferred.Execute rather than run inline
				// in the navigation handler.
				Deferred.Execute(SetupFakeTile);
			}
		}

		private void OnPinToStartButtonClicked(object sender, EventArgs e)
		{
			appSettings.MyRouteFTUPinToStartDone = true;

			if (appSettings.MyRouteFTUPinToStartDone)
			{
				// With no commute tile, an empty one is created and navigation follows only on
				// newer OS versions; an existing tile leads straight to the default page.
				if (MyRouteTileHelper.FindCommuteTile() == null)
				{
					LiveTileHelper.CreateEmptyTile();

					// workaround for imaginary 3rd Windows after WP8.1, which is WP10. Entering settings after fresh install makes tile
					if (Environment.OSVersion.Version > new Version(10, 0))
					{
						NavigationHelper.NavigateToDefault(myRoutePinToStartPage.Uri);
					}
				}
				else
				{
					NavigationHelper.NavigateToDefault(myRoutePinToStartPage.Uri);
				}
			}
		}

		private void SetupFakeTile()
		{
			// Sample values fill the preview as an active commute: 45 minutes of travel and
			// estimated time, medium warning, a localized placeholder destination and all status
			// flags true.
			MyRouteMenuTileInfo tileInfo = new MyRouteMenuTileInfo()
			{
				TravelTime = TimeSpan.FromMinutes(45),
				EstimatedTime = TimeSpan.FromMinutes(45),
				Warning = WarningLevel.Medium,
				DestinationName = StringResources.WP_Drive_FTU_Fake_Work,
				HasCommute = true,
				IsOnline = true,
				GPSEnabled =  true,
				IsUserEnabled = true
			};

			Drive.Controls.MyRouteFakeLiveTile fakeLiveTile = new Drive.Controls.MyRouteFakeLiveTile();
			fakeLiveTile.Update(tileInfo);

			myRoutePinToStartPage.FakeMenuTile.Content = fakeLiveTile;
			// The false argument applies the "ContentVisible" state without visual transitions.
			VisualStateManager.GoToState(myRoutePinToStartPage.FakeMenuTile, "ContentVisible", false);
		}
	}
}

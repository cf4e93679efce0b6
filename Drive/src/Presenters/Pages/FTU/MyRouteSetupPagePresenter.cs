/*
 * Presenter for the setup step of the first-run flow, which offers two ways forward: set up a
 * first commute or finish without one. Setup collects services, wires the two buttons and picks
 * the cloud info text based on whether an account is stored. Setting up a commute opens the
 * commute editor in manual mode when commuting can start, and an error page otherwise. Finishing
 * logs a skip, marks both the setup and pin-to-start steps as done and returns to the default
 * page.
 */
using System.Windows;
using Drive.Common.Assets.i18n;
using Drive.FrameworkExtensions;
using Drive.Model;
using Drive.Pages.Interfaces.FTU;
using Drive.Services;
using Drive.Services.Interfaces;

namespace Drive.Presenters.Pages.FTU
{
	public class MyRouteSetupPagePresenter : ApplicationPagePresenter
	{
		private const int INTRO_STATE_TIMER_MS = 2000;

		private IMyRouteSetupPage myRouteSetupPage;
		private IMyRouteAvailabilityService myRouteAvailability;
		private IAnalyticsService analytics;
		private HERE.Account.IAccountService accountService;

		public override void Setup(IPage page)
		{
			myRouteAvailability = ApplicationContext.Services.MyRouteAvailability;
			analytics = ApplicationContext.Services.Analytics;
			accountService = ApplicationContext.Services.HereAccount;

			myRouteSetupPage = (IMyRouteSetupPage)page;
			myRouteSetupPage.FinishButtonClick += OnFinishButtonClicked;
			myRouteSetupPage.SetupFirstCommuteButtonClick += OnSetupFirstCommuteButtonClicked;
			myRouteSetupPage.PageTitle = ApplicationService.ProductNameCapital;

			// it would be better to have this with the XAML file, but the structure doesn't allow it
			myRouteSetupPage.CloudInfoText = accountService.SignedInAccount != null ? StringResources.WP_Drive_MyCommute_Settings_Descr_4 : StringResources.WP_Drive_MyCommute_Settings_Descr_1;
		}

		private void OnSetupFirstCommuteButtonClicked(object sender, RoutedEventArgs e)
		{
			if (myRouteAvailability.CanStartCommuting)
			{
				// Set on the shared ApplicationModel before navigating, so it is already in place
				// when CommuteEditPage loads.
				ApplicationModel.Instance.CommuteEditInfo.IsManualCreation = true;
				analytics.LogEvent("MC_FTU_START");
				NavigationHelper.Navigate("/Pages/CommuteEditPage.xaml");
			}
			else
			{
				NavigationHelper.Navigate("/Pages/CommuteErrorPage.xaml");
			}
		}

		private void OnFinishButtonClicked(object sender, System.EventArgs e)
		{
			analytics.LogEvent("MC_FTU_SKIP");

			IAppSettingsService appSettings = ApplicationContext.Services.AppSettings;
			appSettings.MyRouteFTUSetupDone = true;
			// With pin-to-start also marked done, the pin-to-start presenter's arrival handler
			// forwards Back arrivals to the default page instead of building its preview tile.
			appSettings.MyRouteFTUPinToStartDone = true;

			if (appSettings.MyRouteFTUSetupDone)
			{
				NavigationHelper.NavigateToDefault(myRouteSetupPage.Uri);
				NavigationHelper.RemoveBackEntry();
			}
		}
	}
}

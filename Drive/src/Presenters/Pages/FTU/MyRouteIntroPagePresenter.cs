/*
 * Presenter for a two-state intro page that advances from First to Last on a timer. Setup wires
 * page events, creates the 3000 ms DispatcherTimer and sets First. Each arrival restores any state
 * saved in PageState and starts the timer unless the state is already Last. The first tick moves
 * First to Last and stops the timer. Leaving stops the timer and stores the state. The Next button
 * records the intro as done in app settings and navigates to the default page.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using System.Windows.Threading;
using Drive.FrameworkExtensions;
using Drive.Pages.Interfaces.FTU;
using Drive.Services;
using Drive.Services.Interfaces;

namespace Drive.Presenters.Pages.FTU
{
	public class MyRouteIntroPagePresenter : ApplicationPagePresenter
	{
		/// <summary>
		/// Delay before the page switches from First to Last: 3000 ms, i.e. three seconds after
		/// arriving.
		/// </summary>
		private const int INTRO_STATE_TIMER_MS = 3000;

		private IMyRouteIntroPage myRouteIntroPage;
		private DispatcherTimer introTimer;
		/// <summary>
		/// Starts at First in Setup and is overwritten by the value saved in PageState when one
		/// exists.
		/// </summary>
		private MyRouteIntroState introState;

		public override void Setup(IPage page)
		{
			myRouteIntroPage = (IMyRouteIntroPage)page;
			myRouteIntroPage.NextButtonClick += OnNextButtonClicked;
			myRouteIntroPage.NavigatedTo += OnNavigatedTo;
			myRouteIntroPage.NavigatedFrom += OnNavigatedFrom;
			introTimer = new DispatcherTimer();
			introTimer.Interval = TimeSpan.FromMilliseconds(INTRO_STATE_TIMER_MS); // switch to next state in X seconds
			introTimer.Tick += OnIntroTimerTicked;
			myRouteIntroPage.PageTitle = ApplicationService.ProductNameCapital;
			introState = MyRouteIntroState.First;
		}

		private void OnNavigatedTo(object sender, NavigationEventArgs e)
		{
			if (myRouteIntroPage.PageState.ContainsKey("introState"))
			{
				string stateValue = myRouteIntroPage.PageState["introState"].ToString();
				// OnNavigatedFrom stores the enum value, but it is read back through ToString and
				// Enum.Parse, so a stored name string parses the same way, e.g. "Last" becomes
				// MyRouteIntroState.Last.
				introState = (MyRouteIntroState)Enum.Parse(typeof(MyRouteIntroState), stateValue);
				myRouteIntroPage.GoToState(introState, wihtoutAnimation: false);
			}

			// A page restored at Last has no further state to reach, so the timer is left stopped.
			if (introState != MyRouteIntroState.Last)
			{
				introTimer.Start();
			}
		}

		private void OnNavigatedFrom(object sender, NavigationEventArgs e)
		{
			// The timer is stopped before leaving so a tick cannot change the state while the page
			// is away.
			introTimer.Stop();
			myRouteIntroPage.PageState["introState"] = introState;
		}

		private void OnIntroTimerTicked(object sender, EventArgs e)
		{
			GoToNextState();
		}

		private void OnNextButtonClicked(object sender, EventArgs e)
		{
			IAppSettingsService appSettings = ApplicationContext.Services.AppSettings;
			appSettings.MyRouteFTUIntroDone = true;

			if (appSettings.MyRouteFTUIntroDone)
			{
				NavigationHelper.NavigateToDefault(myRouteIntroPage.Uri);
				NavigationHelper.RemoveBackEntry();
			}
		}

		private void GoToNextState()
		{
			// Only First has a transition: First becomes Last and the timer stops; in Last the
			// switch does nothing and GoToState just reapplies Last.
			switch (introState)
			{
				case MyRouteIntroState.First:
					introState = MyRouteIntroState.Last;
					introTimer.Stop();
					break;
			}

			// Called without the wihtoutAnimation argument, unlike the restore path in
			// OnNavigatedTo, which passes false explicitly.
			myRouteIntroPage.GoToState(introState);
		}
	}
}

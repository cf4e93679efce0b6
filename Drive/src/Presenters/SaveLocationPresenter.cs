/*
 * Saves a location as a favorite. The position comes from the positioning service when it is
 * enabled and returns one, else from the given map center, else from the last known map center.
 * That position is reverse geocoded while the invoking page's progress bar is shown. The result,
 * or an undefined location when geocoding gives no destination, is added unless it is already a
 * favorite. A self-closing dialog reports either outcome and pops back to the map page on timeout
 * or back key. mainPage is overwritten on each call, so the progress bar and dialogs use the page
 * from the latest call.
 */
namespace Drive.Presenters
{
	using System;
	using System.Device.Location;
	using Common.Assets.i18n;
	using Entities;
	using FrameworkExtensions;
	using Model;
	using Services;
	using Services.Interfaces;
	using Utils;

	/// <summary>
	/// Implements presenter for save current location to favorites -button
	/// </summary>
	public class SaveLocationPresenter : ISaveLocationPresenter
	{
		/// <summary>
		/// Passed as the timeout, in milliseconds, to the reverse geocoder.
		/// </summary>
		private const int REVERSE_GEOCODING_TIMEOUT_MS = 5000;
		/// <summary>
		/// Both dialogs close themselves after this many milliseconds, which produces the Timeout
		/// close reason.
		/// </summary>
		private const int DIALOG_SELFCLOSE_TIMEOUT_MS = 3000;
		private readonly IPositioningService positioningService;
		private readonly IFavoritesService favoritesService;
		private readonly IAnalyticsService analytics;
		private readonly IReverseGeoCoder reverseGeoCode;
		/// <summary>
		/// Set on each save request. When it is null, the progress bar and both dialogs are
		/// skipped.
		/// </summary>
		private ApplicationPage mainPage;

		/// <summary>
		/// Initializes a new instance of the SaveLocationPresenter class.
		/// </summary>
		public SaveLocationPresenter()
		{
			this.positioningService = ApplicationContext.Services.Positioning;
			this.favoritesService = ApplicationContext.Services.FavoritesService;
			this.analytics = ApplicationContext.Services.Analytics;
			this.reverseGeoCode = ApplicationContext.Services.CreateReverseGeoCoder();
		}

		/// <inheritdoc/>
		public void SaveCurrentLocationToFavorites(ApplicationPage invokingPage, GeoCoordinate mapCenter)
		{
			mainPage = invokingPage;

			GeoCoordinate position = null;

			if (this.positioningService.Enabled)
			{
				position = this.positioningService.Position;
			}

			if (position == null)
			{
				position = mapCenter;
			}

			if (position == null)
			{
				position = ApplicationModel.Instance.LastKnownMapCenter;
			}

			this.SaveLocationToFavorites(position);
		}

		/// <summary>
		/// async void: the caller continues as soon as the geocoding await begins, and exceptions
		/// from this method do not reach it.
		/// </summary>
		private async void SaveLocationToFavorites(GeoCoordinate position)
		{
			if (mainPage != null && mainPage is IProgressBarOwner)
			{
				(mainPage as IProgressBarOwner).ShowProgressBar();
			}

			ReverseGeoCodeResult lookedUpResult = await this.reverseGeoCode.ReverseGeoCode(position, ReverseGeocodingMode.OfflineOnline, REVERSE_GEOCODING_TIMEOUT_MS);


			// When geocoding finds nothing, a generated undefined location is stored instead.
			Destination destination = lookedUpResult.Destination ?? FavoritesHelper.GetUndefinedLocation(this.favoritesService, position);

			if (mainPage != null && mainPage is IProgressBarOwner)
			{
				(mainPage as IProgressBarOwner).HideProgressBar();
			}

			// A duplicate gets only the already-added dialog; no add and no analytics event
			// happen.
			if (FavoritesHelper.IsFavorite(this.favoritesService, destination) )
			{
				this.ShowAlreadyAddedDialog();
				return;
			}

			this.favoritesService.Add(destination);
			// The event name records whether the saved location was geocoded or undefined.
			if (lookedUpResult.Destination != null)
			{
				this.analytics.LogEvent("SaveLocation", 0);
			}
			else
			{
				this.analytics.LogEvent("SaveLocationUnknown", 0);
			}

			// When this returns false, no saved dialog is shown here.
			if (this.favoritesService.CheckAndHandleAccountSynchronizationPossible())
			{
				this.ShowSavedDialog(destination);


				if (ApplicationContext.Services.AppSettings.Online &&
					(ApplicationContext.Services.HereAccount.IsSignedInWithValidToken))
				{
					// The sync is started without waiting for it to finish.
					this.favoritesService.Syncronize().FireAndForget();
				}
			}
		}

		private void ShowAlreadyAddedDialog()
		{
			if (mainPage == null)
			{
				return;
			}

			var dialog = new Dialog
			{
				Message = StringResources.WP_Drive_Favorites_1, // Already in favorites
				CloseCallback = closeReason =>
				{
					// Only timeout and back key pop back to the map page; other close reasons stay
					// on the current page.
					if (closeReason == CloseReason.Timeout || closeReason == CloseReason.BackKey)
					{
						if (mainPage.NavigationService.CanGoBack && mainPage.NavigationService.CanGoBack)
						{
							// pop back from the save location flyout page to the map page
							mainPage.NavigationService.GoBack();
						}
					}
				}
			};

			dialog.Show(this.mainPage, DIALOG_SELFCLOSE_TIMEOUT_MS);
		}

		private void ShowSavedDialog(Destination destination)
		{
			if (mainPage == null)
			{
				return;
			}

			var dialog = new Dialog
			{
				Message = string.Empty,
				CloseCallback = closeReason =>
				{
					if (closeReason == CloseReason.Timeout || closeReason == CloseReason.BackKey)
					{
						if (mainPage.NavigationService.CanGoBack)
						{
							// pop back from the save location flyout page to the map page
							mainPage.NavigationService.GoBack();
						}
					}
				}
			};
			dialog.MessageText.Inlines.Clear();
			dialog.MessageText.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;

			var messageText = StringResources.wp7_drive_was_saved_dlg;
			// The template is split around its placeholder so the title can be coloured. The
			// template must contain '{' before '}'. For example, "Saved {0}!" gives braces at 6
			// and 8, a first part "Saved ", and a third part of length 10-8-1=1, which is "!".
			int leftBraceIndex = messageText.IndexOf('{');
			int rightBraceIndex = messageText.IndexOf('}');

			var firstText = messageText.Substring(0, leftBraceIndex);
			var thirdText = messageText.Substring(rightBraceIndex + 1, (messageText.Length - rightBraceIndex) - 1);
			// The phone accent brush colours only the destination title run.
			var brush = System.Windows.Application.Current.Resources["PhoneAccentBrush"] as System.Windows.Media.SolidColorBrush;

			dialog.MessageText.Inlines.Add(new System.Windows.Documents.Run { Text = firstText });
			dialog.MessageText.Inlines.Add(new System.Windows.Documents.Run { Text = destination.AddressTitle, Foreground = brush });
			dialog.MessageText.Inlines.Add(new System.Windows.Documents.Run { Text = thirdText });
			dialog.Show(this.mainPage, DIALOG_SELFCLOSE_TIMEOUT_MS);
		}
	}
}

/*
 * Runs the voice selection page. On each navigation to the page it lists the installed voices,
 * after a leading none entry. When the voice catalogue is empty, it fetches the catalogue first
 * and fills the list when the fetch finishes. A clicked voice may need an update prompt that leads
 * to the download page. If the ImperialUS unit system is active and the voice lacks support for
 * it, a dialog offers to switch to ImperialUK. Otherwise the voice is stored as the navigation
 * voice and the stack pops to the first page. The catalogue-finished handler stays attached only
 * while a fetch is awaited on the visible page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Device.Location;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using Drive.Common.Assets.i18n;
using Drive.Controls;
using Drive.Entities;
using Drive.FrameworkExtensions;
using Drive.Model.Interfaces;
using Drive.Pages.Interfaces;
using Drive.Services;
using Drive.Services.Interfaces;
using Drive.Utils;
using Microsoft.Phone.Controls;
using Nokia.CALTATO;
using UnitSystem = Drive.Entities.UnitSystem;

namespace Drive.Presenters.Pages
{
	public class VoiceListPagePresenter : ApplicationPagePresenter
	{
		private IVoiceListPage voiceListPage;
		private IVoiceService voice;
		private IAppSettingsService appSettings;
		private IGuidanceSettingsService guidanceSettings;
		private IAnalyticsService analytics;
		private INetworkInfoService networkInfo;

		public override void Setup(IPage page)
		{
			voiceListPage = (IVoiceListPage)page;

			// Cleared before any items exist; PopulateList adds the items again on each
			// navigation.
			voiceListPage.SelectedVoiceListItem = null;

			voiceListPage.NavigatedTo += OnNavigatedTo;
			voiceListPage.NavigatedFrom += OnNavigatedFrom;

			voiceListPage.DownloadNewButtonClick += OnDownloadNewButtonClicked;

			voiceListPage.OrientationChanged += OnOrientationChanged;

			voice = ApplicationContext.Services.Voice;
			appSettings = ApplicationContext.Services.AppSettings;
			guidanceSettings = ApplicationContext.Services.GuidanceSettings;
			analytics = ApplicationContext.Services.Analytics;
			networkInfo = ApplicationContext.Services.NetworkInfo;
		}

		private void UpdateVoiceList()
		{
			// Only update voice list from server when needed/possible.
			if (voice.IsEmpty)
			{
				bool networkAvailable = networkInfo.IsConnectionEnabled();
				if (appSettings.Online && networkAvailable)
				{
					// If a fetch is already running, no second one starts, but the handler is
					// attached again so the running fetch still fills the list.
					voice.CatalogDownloadFinished -= OnVoiceCatalogDownloadFinished;
					voice.CatalogDownloadFinished += OnVoiceCatalogDownloadFinished;
					if (voice.State != VoiceList_EngineState.UPDATING)
					{
						voice.UpdateVoiceList();
					}

					// The updating message stays until OnVoiceCatalogDownloadFinished hides it.
					voiceListPage.ShowUpdatingListMessage();
				}
				else
				{
					// Offline or without a connection there is no catalogue to show, so the error
					// dialog's close pops the page off the stack.
					Deferred.Execute(ShowUpdateErrorDialog);
				}
			}
			else
			{
				// With a catalogue present, the list is built at once and the current navigation
				// voice is checked.
				PopulateList(voice.InstalledVoices, guidanceSettings.NavigationVoice);
			}
		}

		private void Terminate()
		{
			voice.CatalogDownloadFinished -= OnVoiceCatalogDownloadFinished;
		}

		private void NavigateToVoiceDownloadPage(int voiceId)
		{
			// Without a catalogue the download page has nothing to offer, so a dialog is shown
			// instead.
			if (!voice.IsEmpty)
			{
				const string pageUrl = @"/Pages/VoiceDownloadPage.xaml";
				var parameters = new Dictionary<string, string>();

				// Only add the voice ID to the parameters, if the voiceID was given.
				if (voiceId > 0)
				{
					parameters.Add("voiceIdToUpdate", voiceId.ToString());
				}

				NavigationHelper.Navigate(pageUrl, parameters);
			}
			else
			{
				ShowNoVoiceListDialog();
			}
		}

		private void CheckImpUs(int voiceId)
		{
			CheckImpUs(voice.GetVoiceById(voiceId));
		}

		private void SelectAndGoBack(int voiceId, bool changeToImpUk = false)
		{
			// The value is written and then read back. If the settings service keeps a different
			// ID (for example, 7 is set but 3 is read), nothing navigates and the previous list
			// item is checked again.
			guidanceSettings.NavigationVoice = voiceId;
			bool success = guidanceSettings.NavigationVoice == voiceId;
			if (success)
			{
				if (changeToImpUk)
				{
					// The unit system changes only after the voice was accepted.
					appSettings.Unit = UnitSystem.ImperialUK;
				}

				NavigationHelper.PopToFirstPage();
			}
			else
			{
				voiceListPage.SelectedVoiceListItem.IsChecked = true;
			}
		}

		private void PopulateList(IEnumerable<IVoice> voices, int voiceId)
		{
			voiceListPage.ClearVoiceList();

			// The none item comes first and is checked when the stored ID equals NONE_ID. Each
			// voice item is checked when its ID matches the stored ID.
			var voiceItem = VoiceHelper.CreateNoneItem(voiceId == VoiceHelper.NONE_ID);
			voiceItem.Click += OnVoiceClicked;
			voiceListPage.AddVoiceItem(voiceItem);

			foreach (var iVoice in voices)
			{
				voiceItem = VoiceHelper.CreateVoiceItem(iVoice, iVoice.ID == voiceId);
				voiceItem.Click += OnVoiceClicked;

				voiceListPage.AddVoiceItem(voiceItem);
			}

			// Scrolling is queued through Deferred.Execute after all items have been added.
			Deferred.Execute(ScrollToSelectedVoiceItem);
		}

		private void OnOrientationChanged(object sender, OrientationChangedEventArgs e)
		{
			voiceListPage.PageScrollableContainer.Orientation = e.Orientation;
		}

		#region "Dialog-related stuff"

		/// <summary>
		/// Only an active ImperialUS unit combined with a voice lacking support shows the dialog.
		/// Every other case selects the voice directly. For example, ImperialUK with any voice
		/// selects at once.
		/// </summary>
		private void CheckImpUs(IVoice selectedVoice)
		{
			bool supportsImpUS = VoiceHelper.SupportsImpUS(selectedVoice);
			UnitSystem currentUnitSystem = appSettings.Unit;

			if (currentUnitSystem == UnitSystem.ImperialUS
				&& !supportsImpUS)
			{
				ShowImpUsErrorDialog(selectedVoice.ID, selectedVoice.Description);
			}
			else
			{
				SelectAndGoBack(selectedVoice.ID);
			}
		}

		private void UpdateVoice(int voiceId)
		{
			NavigateToDownloadNewVoicePage(voiceId);
		}

		#endregion

		#region "Event handlers"

		private void NavigateToDownloadNewVoicePage(int voiceId = -1)
		{
			NavigateToVoiceDownloadPage(voiceId);
		}

		private void ScrollToSelectedVoiceItem()
		{
			voiceListPage.PageScrollableContainer.UpdateScrollButtons();

			if (voiceListPage.SelectedVoiceListItem != null)
			{
				voiceListPage.ScrollToVoiceItem(voiceListPage.SelectedVoiceListItem);
			}
		}

		private void ShowImpUsErrorDialog(int voiceId, string description)
		{
			var dialog = new Dialog
			{
				FirstButtonText = StringResources.wp7_drive_yes_btn_short,
				SecondButtonText = StringResources.wp7_drive_no_btn_short,
				Message = string.Format(StringResources.wp7_drive_voice_activation_err, description),
				CloseCallback = closeReason =>
				{
					// Yes selects the voice and switches to ImperialUK. Any other close reason
					// re-checks the previously selected item, leaving the choice unchanged.
					if (closeReason == CloseReason.FirstButton)
					{
							SelectAndGoBack(voiceId, true);
					}
					else
					{
						voiceListPage.SelectedVoiceListItem.IsChecked = true;
					}
				}
			};

			voiceListPage.ShowDialog(dialog);
		}

		private void PromptVoiceUpdate(int voiceId, string languageFromDescption)
		{
			var dialog = new Dialog
			{
				Message =
					string.Format(
					StringResources.wp7_drive_voice_update_first_parag_dlg + " " + StringResources.wp7_drive_voice_update_second_parag_dlg, languageFromDescption),
				FirstButtonText = StringResources.wp7_drive_yes_btn_short,
				SecondButtonText = StringResources.wp7_drive_voice_later_btn,
				CloseCallback = closeReason =>
					{
						// Yes opens the download page with this ID so that voice is updated. Later
						// continues with the unit check and selection as for an up-to-date voice.
						// Other close reasons do nothing.
						if (closeReason == CloseReason.FirstButton)
						{
							NavigateToVoiceDownloadPage(voiceId);
						}
						else if (closeReason == CloseReason.SecondButton)
						{
							CheckImpUs(voiceId);
						}
					}
			};

			voiceListPage.ShowDialog(dialog);
		}

		private void ShowNoVoiceListDialog()
		{
			var dialog = new Dialog
			{
				FirstButtonText = StringResources.wp7_drive_ok_btn_short,
				Message = StringResources.wp7_drive_voice_download_nocatalogue_err
			};

			voiceListPage.ShowDialog(dialog);
		}
		private void ShowUpdateErrorDialog()
		{
			var dialog = new Dialog
			{
				Message = StringResources.wp7_drive_voice_download_nocatalogue_err,
				FirstButtonText = StringResources.wp7_drive_ok_btn_short,
				CloseCallback = reason => NavigationHelper.PopBack()
			};

			voiceListPage.ShowDialog(dialog);
		}

		private void OnDownloadNewButtonClicked(object sender, EventArgs e)
		{
			NavigateToDownloadNewVoicePage();
		}

		private void OnNavigatedTo(object sender, NavigationEventArgs e)
		{
			UpdateVoiceList();

			// Scroll state is restored after the list update has started.
			voiceListPage.PageScrollableContainer.LoadStateFrom(voiceListPage.PageState);
		}

		private void OnNavigatedFrom(object sender, NavigationEventArgs e)
		{
			// Detaching here stops a fetch that finishes after the page is left from repopulating
			// it.
			Terminate();

			voiceListPage.PageScrollableContainer.SaveStateTo(voiceListPage.PageState);
		}

		private void OnVoiceCatalogDownloadFinished(object sender, IInstallationEventArgs e)
		{
			// The handler is one-shot. UpdateVoiceList attaches it again when another fetch is
			// needed.
			voice.CatalogDownloadFinished -= OnVoiceCatalogDownloadFinished;

			// A catalogue still empty after the fetch ends in the error dialog, which pops the
			// page.
			if (voice.IsEmpty)
			{
				ShowUpdateErrorDialog();
				return;
			}

			voiceListPage.HideUpdatingListMessage();
			PopulateList(voice.InstalledVoices, guidanceSettings.NavigationVoice);

			Deferred.Execute(
				() =>
				{
					if (voiceListPage.SelectedVoiceListItem != null)
					{
						voiceListPage.ScrollToVoiceItem(voiceListPage.SelectedVoiceListItem);
					}
				}
			);
		}

		private void OnVoiceClicked(object sender, RoutedEventArgs e)
		{
			int voiceId = (sender as InstalledVoiceItem).Id;

			// The none entry has no voice object, so it is selected without the update or unit
			// checks.
			if (voiceId == VoiceHelper.NONE_ID)
			{
				SelectAndGoBack(voiceId);
				return;
			}

			IVoice voice = this.voice.GetVoiceById(voiceId);
			// Only UPDATABLE voices prompt for an update. Any other state goes straight to the
			// unit check.
			if (voice != null && voice.InstallationState == VoiceState.UPDATABLE)
			{
				// Voice is not up-to-date. Request user to update.
				string language = VoiceHelper.GetLanguageFromDescription(voice);
				PromptVoiceUpdate(voiceId, language);
			}
			else
			{
				// Voice is up-to-date.
				CheckImpUs(voice);
			}
		}

		#endregion
	}
}

/*
 * Lists the voices that are not yet installed as clickable items. A click stores the item's ID in
 * ApplicationModel.Instance.FTUSelectedVoice and pops back to the installation page, which reads
 * that ID when navigated to. When the page loads, it scrolls to the previously chosen voice, if
 * there is one.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Drive.Common.Assets.i18n;
using Drive.Controls;
using Drive.Entities;
using Drive.FrameworkExtensions;
using Drive.Model;
using Drive.Pages.Common;
using Drive.Pages.Interfaces.FTU;
using Drive.Services;
using Microsoft.Phone.Shell;
using Drive.Services.Interfaces;
using Drive.Utils;
using Nokia.CALTATO;

namespace Drive.Presenters.Pages.FTU
{
    /// <summary>
    /// Presenter for choosing a voice pack to download
    /// </summary>
    public class VoiceSelectionPagePresenter : ApplicationPagePresenter
    {
        private IVoiceSelectionPage voiceSelectionPage;
        private IVoiceService voiceService;

        /// <summary>
        /// Kept alongside the page's list so an item can be found by ID for scrolling.
        /// </summary>
        private List<NotInstalledVoiceItem> voiceItems;

        public override void Setup(IPage page)
        {
            voiceSelectionPage = (IVoiceSelectionPage)page;
            voiceSelectionPage.PageLoaded+=OnPageLoaded;
            voiceService = ApplicationContext.Services.Voice;

            // The list is built once in Setup, from the not-installed voices at that moment.
            PopulateList();
        }

        private void PopulateList()
        {
            IEnumerable<IVoice> voices = voiceService.NotInstalledVoices;
            voiceItems = new List<NotInstalledVoiceItem>();
            NotInstalledVoiceItem voiceItem;

            foreach (IVoice voice in voices)
            {
                voiceItem = voice.CreateVoiceItem();
                voiceItem.Click += OnListItemClicked;
                voiceItems.Add(voiceItem);
                voiceSelectionPage.AddItemToVoiceList(voiceItem);
            }
        }

        private void ScrollToVoiceItem(int voiceId)
        {
            NotInstalledVoiceItem voiceItem = GetVoiceItemById(voiceId);
            voiceSelectionPage.ScrollToVoiceItem(voiceItem);
        }

        private NotInstalledVoiceItem GetVoiceItemById(int voiceId)
        {
            // Returns null when no item has that ID, for example when the chosen voice is already
            // installed.
            return voiceItems.Find(v => v != null && v.Id == voiceId);
        }

        private void OnListItemClicked(object sender, RoutedEventArgs e)
        {
            // The ID is taken from the clicked item. The installation page reads it back when
            // navigated to.
            int selectedVoiceId = (sender as NotInstalledVoiceItem).Id;
            ApplicationModel.Instance.FTUSelectedVoice = selectedVoiceId;
            NavigationHelper.PopBack();
        }

        private void OnPageLoaded(object sender, EventArgs e)
        {
            // -1 means no voice is chosen yet, so there is nothing to scroll to.
            if (ApplicationModel.Instance.FTUSelectedVoice != -1)
            {
                ScrollToVoiceItem(ApplicationModel.Instance.FTUSelectedVoice);
            }
        }
    }
}

using Drive.Controls;
using Drive.Pages.Interfaces.FTU;
using System;
using System.Windows;

namespace Drive.Pages.FTU
{
    /// <summary>
    /// First use: the voices that can be downloaded, one to choose.
    /// </summary>
    public partial class VoiceSelectionPage : FrameworkExtensions.ApplicationPage, IVoiceSelectionPage
    {
        public event EventHandler<EventArgs> PageLoaded;

        public ScrollableContainer PageScrollableContainer
        {
            get { return ScrollableContainer; }
        }

        public VoiceSelectionPage()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        public void AddItemToVoiceList(NotInstalledVoiceItem voiceItem)
        {
            VoicesList.Children.Add(voiceItem);
        }

        public int GetItemInxed(NotInstalledVoiceItem selectedVoiceItem)
        {
            return VoicesList.Children.IndexOf(selectedVoiceItem);
        }

        public void ScrollToVoiceItem(NotInstalledVoiceItem voiceItem)
        {
            ScrollableContainer.ScrollToIndex(GetItemInxed(voiceItem));
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (PageLoaded != null)
                PageLoaded(this, EventArgs.Empty);
        }
    }
}

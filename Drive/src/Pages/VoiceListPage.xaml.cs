using Drive.Controls;
using Drive.FrameworkExtensions;
using Drive.Pages.Interfaces;
using System;
using System.Linq;
using System.Windows;

namespace Drive.Pages
{
    /// <summary>
    /// The installed navigation voices, one of them selected, and the way to download new ones.
    /// </summary>
    public partial class VoiceListPage : ApplicationPage, IVoiceListPage
    {
        private InstalledVoiceItem selectedVoiceListItem;

        public event EventHandler<EventArgs> DownloadNewButtonClick;

        /// <summary>
        /// The voice item chosen last, or else the checked one.
        /// </summary>
        public InstalledVoiceItem SelectedVoiceListItem
        {
            get { return selectedVoiceListItem ?? VoicesList.Children.OfType<InstalledVoiceItem>().FirstOrDefault(i => i.IsChecked == true); }
            set { selectedVoiceListItem = value; }
        }

        public ScrollableContainer PageScrollableContainer
        {
            get { return ScrollableContainer; }
        }

        public VoiceListPage()
        {
            InitializeComponent();
        }

        public void ShowUpdatingListMessage()
        {
            UpdatingListMessage.Visibility = Visibility.Visible;
        }

        public void HideUpdatingListMessage()
        {
            UpdatingListMessage.Visibility = Visibility.Collapsed;
        }

        public void AddVoiceItem(InstalledVoiceItem noneItem)
        {
            VoicesList.Children.Add(noneItem);
        }

        public void ClearVoiceList()
        {
            VoicesList.Children.Clear();
            selectedVoiceListItem = null;
        }

        public void ShowDialog(Dialog dialog)
        {
            Deferred.Execute(() => dialog.Show(this));
        }

        public void ScrollToVoiceItem(InstalledVoiceItem voiceItem)
        {
            ScrollableContainer.ScrollToIndex(VoicesList.Children.IndexOf(voiceItem));
        }

        private void OnDownloadNewButtonClick(object sender, RoutedEventArgs e)
        {
            if (DownloadNewButtonClick != null)
                DownloadNewButtonClick(this, EventArgs.Empty);
        }
    }
}

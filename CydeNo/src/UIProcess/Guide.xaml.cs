using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using CydeNo.Navigation;
using CydeNo.OneWorld;
using CydeNo.Services;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents;
using CydeNo.UIComponents.Helper;

namespace CydeNo.UIProcess
{
    /// <summary>
    /// Page to show a guide.
    /// </summary>
    public partial class Guide
    {
        /// <summary>
        /// Url of this page.
        /// </summary>
        public const string PageUrl = "/CydeNo;component/UIProcess/GuidePage.xaml";

        /// <summary>
        /// Storage key for the Guide NavigationMessage in the tombstone.
        /// </summary>
        public const string StorageGuideNavigationMessage = "StorageGuideNavigationMessage";

        /// <summary>
        /// List of guides based on editorial content of a loaded place.
        /// </summary>
        private readonly List<EditorialContent> contentList;

        /// <summary>
        /// The loaded place.
        /// </summary>
        private Place place;

        /// <summary>
        /// The prime editorial content, if one is specified.
        /// </summary>
        private EditorialContent primeContent;

        /// <summary>
        /// Creates a new instance of <see cref="Guide"/>.
        /// </summary>
        public Guide()
        {
            // The list is kept for the life of the page instance and is refilled each time the
            // guide content is set.
            contentList = new List<EditorialContent>();
            InitializeComponent();
            LayoutRoot.FlowDirection = ScreenHelper.FlowDirection;
        }

        /// <summary>
        /// Handles the <code>NavigatedTo</code> event for the page.
        /// </summary>
        /// <param name="e">The navigation parameter</param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            LayoutRoot.DataContext = this;

            if (e.NavigationMode == NavigationMode.Back)
            {
                // Back navigation puts the saved message into NavigationMessage.Current, so the
                // code below rebuilds from it. With nothing saved, Current stays as it was.
                RestoreTombstone();
            }

            var message = NavigationMessage.Current as GuideNavigationMessage;

            if (null != message)
            {
                // These are kept so that SaveTombstone can write them back.
                primeContent = message.PrimeContent;
                place = message.Place;
                SetGuideContent(place, primeContent, message.SelectedIndex);
            }
        }

        /// <summary>
        /// Reacts when the page is over, by cleaning the UI and saving backstack data if it hasn't been cleared.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            if (e.NavigationMode == NavigationMode.Back)
            {
                ClearTombstone();
                // Workaround pivot event leak bug that causes TilePod to stick use things - WP 7.1
                GuidesPivot.Items.Clear();
                return;
            }

            // Forward navigation or leaving the app saves the place, the selected pivot index and
            // the prime content.
            SaveTombstone();
        }

        #region Guide management
        // sets the data from the place in all the supplier pivot items.
        private void SetGuideContent(Place p, EditorialContent prime, int index)
        {
            if (null == p)
            {
                // Without a place, the pivot is left untouched and no error is shown.
                return;
            }

            // clean out all items in the pivot control.
            GuidesPivot.Items.Clear();
            contentList.Clear();

            EditorialContent[] editorialContents = null;
            if (null != prime)
            {
                // A prime content shows just that guide. Otherwise all editorials are used,
                // provided the entry at index is not null.
                editorialContents = new[] { prime };
            }
            else if (p.Editorials != null && p.Editorials.Items[index] != null)
            {
                editorialContents = p.Editorials.Items;
            }

            // add the items.
            if (editorialContents != null)
            {
                // The list was emptied above, so it holds only the new set and repeat visits do
                // not double the pivot.
                foreach (var ec in editorialContents)
                {
                    contentList.Add(ec);
                }
            }
         
            // set the place name as the title of the pivot control if a place exists.
            if (!string.IsNullOrEmpty(p.Title))
            {
                GuidesPivot.Title = p.PlaceTitle.ToUpper();
            }
            for (var i = 0; i < contentList.Count; i++)
            {
                // There is one pivot item per entry, so pivot positions match contentList indexes.
                GuidesPivot.Items.Add(CreateNewItem(i));
            }

            // set the index of the items.
            GuidesPivot.SelectedIndex = index;

            if (0 == GuidesPivot.Items.Count)
            {
                // An empty pivot is reported as a network failure, and the page goes back when the
                // back stack allows.
                ErrorHelper.ShowErrorMessage(new CommunicationFailure(CommunicationFailReason.CommunicationNoNetwork, false), null);
                if (NavigationService.CanGoBack)
                {
                    NavigationService.GoBack();
                }
            }
        }

        private PivotItem CreateNewItem(int contentIndex)
        {
            // create a pivot item for supplier item at the requested index.
            var content = contentList[contentIndex];
            var supps = content.Supplier;

            // get all images matching the provider.
            var provImages = GetImagesForContent(place, content);

            // build the header.
            var item = new GuidePivotItem(content, provImages, place)
            {
                Header = supps != null && supps.Title != null ? supps.Title : string.Empty,
                Style = (System.Windows.Style)Resources["GuideTemplate"]
            };
            // Applying the template now builds the item's visual tree before it is added to the
            // pivot.
            item.ApplyTemplate();

            return item;
        }
        #endregion

        /// <summary>
        /// Get image contents of place based on the given content.
        /// </summary>
        /// <param name="targetPlace">Place we're getting images for</param>
        /// <param name="content">Content that we're getting image for</param>
        /// <returns>Array of images that are found, maximum number is 8.</returns>
        private ImageContent[] GetImagesForContent(Place targetPlace, EditorialContent content)
        {
            var images = new List<ImageContent>();
            if (content != null && targetPlace != null && targetPlace.Images != null && targetPlace.Images.Items != null)
            {
                // An image matches a guide only when both have a supplier with the same Href.
                images.AddRange(targetPlace.Images.Items.Where(image => content.Supplier != null && image.Supplier != null && image.Supplier.Href == content.Supplier.Href));
                
                if (8 < images.Count)
                {
                    // This keeps the first 8 in place order; 11 matches lose the last 3.
                    images.RemoveRange(8, images.Count - 8); // trim the array down to the allowed size.
                }
            }

            return images.ToArray(); // make the list an array.
        }

        #region Tombstone methods
        private void SaveTombstone()
        {
            // A new message is saved with the current selection, so a restore reopens on the guide
            // last shown.
            Storage.SetTombstoneKey(StorageGuideNavigationMessage, new GuideNavigationMessage(place, GuidesPivot.SelectedIndex, primeContent));
        }

        private void RestoreTombstone()
        {
            // With nothing saved, the current message is kept.
            NavigationMessage.Current = Storage.GetTombstoneValue(StorageGuideNavigationMessage, NavigationMessage.Current);
        }

        private void ClearTombstone()
        {
            Storage.ClearTombstoneKey(StorageGuideNavigationMessage);
        }
        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using CydeNo.i18n;
using CydeNo.Navigation;
using CydeNo.OneWorld;
using CydeNo.Services;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents;

namespace CydeNo.UIProcess
{
    /// <summary>
    /// Full screen image viewer page.
    /// </summary>
    public partial class FullScreenImageViewer
    {
        /// <summary>
        /// Url of this page.
        /// </summary>
        public const string PageUrl = "/CydeNo;component/UIProcess/FullScreenImagePage.xaml";

        /// <summary>
        /// Query string parameter for the identifier of the place for which to show the media.
        /// </summary>
        public const string PlaceIdKey = "placeId";

        /// <summary> 
        /// Query string parameter for the URL of the place for which to show the media. 
        /// </summary> 
        public const string PlaceHrefKey = "placeHref";

        /// <summary>
        /// Query string parameter for the selected index of the image to start the gallery from.
        /// </summary>
        public const string IndexKey = "index";

        /// <summary>
        /// Type of the route to open the picture viewer
        /// </summary>
        public const string Type = "type";

        /// <summary>
        /// Supplier Index of the route to open the picture viewer
        /// </summary>
        public const string SupplierIndex = "supplier_index";
        
        /// <summary>
        /// This is the prefix of the placeholder shown after a failed load.
        /// SetFailedImageVisibility appends "dark.png" or "light.png".
        /// </summary>
        private const string MissingImageSource = "/CydeNo;component/Images/missing_fullscreenimage_";

        private const string StorageFullScreenImageIndex = "StorageFullScreenImageIndex";
        private const string StorageFullScreenImagePivotIndex = "StorageFullScreenImagePivotIndex";
        private const string StorageFullScreenImageData = "StorageFullScreenImageData";
        
        /// <summary>
        /// Index of the image to start the gallery from.
        /// </summary>
        private int index;

        /// <summary>
        /// List of images to be shown in the gallery.
        /// </summary>
        private List<ImageContent> imagesList;
        
        /// <summary>
        /// Index of the image shown in the pivot control in the prior call.
        /// </summary>
        private int oldPivotIndex = -1;
        
        /// <summary>
        /// Creates a new instance of the <see cref="FullScreenImageViewer"/>.
        /// </summary>
        public FullScreenImageViewer()
        {
            InitializeComponent();
            LayoutRoot.FlowDirection = ScreenHelper.FlowDirection;
            GalleryPivot.SelectionChanged += OnGalleryPivotSelectionChanged;
        }

        /// <summary>
        /// Handles the <code>NavigatedTo</code> event for the page.
        /// </summary>
        /// <param name="e">The navigation parameter</param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            LayoutRoot.DataContext = this;
            // The list is rebuilt on every arrival, either from the tombstone or from the
            // navigation message.
            imagesList = new List<ImageContent>();
            // The handler is added here and removed in OnNavigatedFrom, so it is attached only
            // while the page is shown.
            OrientationChanged += OnOrientationChanged;

            // restore tombstone
            if (null != e && NavigationMode.Back == e.NavigationMode && !e.IsNavigationInitiator)
            {
                // A back navigation the app did not start means the page is returning from outside
                // the app. State then comes from the tombstone instead of the navigation message.
                RestoreTombstone();
                return;
            }

            if (NavigationMessage.Current is MediaNavigationMessage)
            {
                var message = NavigationMessage.Current as MediaNavigationMessage;
                index = message.SelectedIndex;
                if (null != message.Images && 0 < message.Images.Length)
                {
                    imagesList.AddRange(message.Images);
                }
                UpdatePivotItems();
            }
        }

        /// <summary>
        /// Handles the <code>NavigatedFrom</code> event for the page.
        /// </summary>
        /// <param name="e">The navigation parameter</param>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            OrientationChanged -= OnOrientationChanged;
            // Leaving backwards removes the page, so its saved state is dropped. Any other
            // departure, including leaving the app, saves it.
            if (NavigationMode.Back == e.NavigationMode)
            {
                ClearTombstone();
                GalleryPivot.SelectionChanged -= OnGalleryPivotSelectionChanged;
                return;
            }

            SaveTombstone();
        }

        // updates the active image item and all the others.
        private void OnGalleryPivotSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The first selection change only records the pivot position, because there is no
            // earlier one to compare with.
            if (-1 != oldPivotIndex && 0 < imagesList.Count)
            {
                // see if going to the right, or to the left.
                if ((0 == oldPivotIndex && 1 == GalleryPivot.SelectedIndex) ||
                    (1 == oldPivotIndex && 2 == GalleryPivot.SelectedIndex) ||
                    (2 == oldPivotIndex && 0 == GalleryPivot.SelectedIndex))
                {
                    // The three pivot items wrap, so 0→1, 1→2 and 2→0 are forward swipes. Every
                    // other change counts as a step back.
                    index++;
                }
                else
                {
                    index--;
                }
                // wrap.
                if (index > imagesList.Count - 1)
                {
                    // With 5 images, stepping forward from index 4 wraps to 0, and stepping back
                    // from 0 wraps to 4.
                    index = 0;
                }
                if (0 > index)
                {
                    index = imagesList.Count - 1;
                }
                UpdatePivotItems();
            }
            oldPivotIndex = GalleryPivot.SelectedIndex;
        }

        // sets the the shown items to the one before and after the currently active one.
        private void UpdatePivotItems()
        {
            // get next and previous index in the array, wrapping if necessary.
            var currentListIndex = index;
            // The pivot items beside the selected one get the neighbouring images, so a swipe
            // either way lands on the right image. With 5 images, index 0 and pivot 2 selected,
            // pivot 2 shows image 0, pivot 0 shows image 1 and pivot 1 shows image 4. With a
            // single image, all three items show image 0.
            var previousListIndex = (currentListIndex > 0) ? currentListIndex - 1 : imagesList.Count - 1;
            var nextListIndex = (currentListIndex == imagesList.Count - 1) ? 0 : currentListIndex + 1;

            // get next and previous index in the pivot, wrapping if necessary.
            var currentPivot = GalleryPivot.SelectedIndex;
            var nextPivot = (currentPivot == 2) ? 0 : currentPivot + 1;
            var previousPivot = (currentPivot == 0) ? 2 : currentPivot - 1;

            // set the images.
            UpdatePivotItem(currentPivot, currentListIndex);
            UpdatePivotItem(nextPivot, nextListIndex);
            UpdatePivotItem(previousPivot, previousListIndex);
        }

        /// <summary>
        /// This depends on the child order of each pivot item's grid: 0 is the image grid (image,
        /// then failed-image placeholder), 1 the progress bar, 2 the portrait caption and 3 the
        /// landscape caption. Reordering the XAML breaks these casts.
        /// </summary>
        private Grid GetCaptionGrid(int pivotIndex, bool isLandscape = false)
        {
            var pivotItem = (PivotItem) GalleryPivot.Items[pivotIndex];
            var mainGrid = (Grid)pivotItem.Content;
            return (Grid)mainGrid.Children[isLandscape ? 3 : 2];
        }

        private TextBlock GetCaptionTextBlockElement(int pivotIndex, bool isLandscape = false)
        {
            var captionGrid = (Grid)GetCaptionGrid(pivotIndex, isLandscape);
            return (TextBlock)captionGrid.Children[0];
        }

        private Image GetImageElement(int pivotIndex, bool failedImage = false)
        {
            // An index of -1 gets a detached Image, so setting its Source has no visible effect.
            if (pivotIndex == -1)
                return new Image();

            var pivotItem = (PivotItem)GalleryPivot.Items[pivotIndex];
            var mainGrid = (Grid)pivotItem.Content;
            var imageGrid = (Grid)mainGrid.Children[0];

            return failedImage ? (Image)imageGrid.Children[1] : (Image)imageGrid.Children[0];
        }

        private ProgressBar GetProgressBarElement(int pivotIndex)
        {
            var pivotItem = (PivotItem) GalleryPivot.Items[pivotIndex];
            var mainGrid = (Grid) pivotItem.Content;
            return (ProgressBar)mainGrid.Children[1];
        }

        // update a pivot item with an image.
        private void UpdatePivotItem(int pivotIndex, int listIndex)
        {
            // A list index outside the list leaves the pivot item as it was.
            if (0 > listIndex || imagesList.Count <= listIndex)
            {
                return;
            }

            // An image without dimensions leaves the pivot item showing its previous content.
            if(null == imagesList[listIndex].Dimensions)
            {
                return;
            }

            BitmapImage selectedImage;
            // Fullscreen holds either a relative or absolute URI string or a bitmap already in memory. Any
            // other string or type gives a null Source.
            if(imagesList[listIndex].Dimensions.Fullscreen is string && Uri.IsWellFormedUriString(imagesList[listIndex].Dimensions.Fullscreen as string, UriKind.RelativeOrAbsolute))
            {
                selectedImage = new BitmapImage(new Uri(imagesList[listIndex].Dimensions.Fullscreen as string, UriKind.RelativeOrAbsolute));
            }
            else
            {
                selectedImage = imagesList[listIndex].Dimensions.Fullscreen as BitmapImage;
            }
            // The caption falls back from Attribution to the supplier title, then to null.
            var caption = string.IsNullOrEmpty(imagesList[listIndex].Attribution) ?
                 imagesList[listIndex].Supplier == null ? null : imagesList[listIndex].Supplier.Title :
                 imagesList[listIndex].Attribution;
            
            GetImageElement(pivotIndex).Source = selectedImage;
            // Custom-attributed images show no progress bar. For the others, OnImageOpened hides
            // it once the image loads.
            if (!string.IsNullOrEmpty(caption) && caption.Equals(LocalizedResourceStrings.ADDPHOTO_CUSTOM_ATTRIBUTION))
            {
                SetProgressIndicatorVisibility(pivotIndex, false);
            }
            else
            {
                SetProgressIndicatorVisibility(pivotIndex, true);
            }
            // Pivot items are reused, so a placeholder left visible by an earlier failure is
            // hidden again here.
            SetFailedImageVisibility(pivotIndex, false);
            // Both captions are filled so that an orientation change only has to switch their
            // visibility.
            GetCaptionTextBlockElement(pivotIndex).Text = caption;
            GetCaptionTextBlockElement(pivotIndex, true).Text = caption;
        }

        // changes the visibility of the progress bar.
        private void SetProgressIndicatorVisibility(int pivotIndex, bool visible)
        {
            // The change is queued on the dispatcher, so it runs after the current handler
            // returns, in the order the calls were made.
            Dispatcher.BeginInvoke((() =>
                GetProgressBarElement(pivotIndex).Visibility = visible ? Visibility.Visible : Visibility.Collapsed));
        }

        // changes the visibility of the failed image.
        private void SetFailedImageVisibility(int pivotIndex, bool visible)
        {
            var failedImage = GetImageElement(pivotIndex, true);
            failedImage.Opacity = visible ? 1 : 0;
            // The theme counts as dark when the resource lies strictly between 0 and 2: a value of
            // 1 gives dark, 0 gives light.
            var dark = Math.Abs((double) Application.Current.Resources["PhoneDarkThemeOpacity"] - 1) < 1;
            failedImage.Source = new BitmapImage(new Uri(MissingImageSource + (dark ? "dark" : "light") + ".png",
                UriKind.Relative));
        }

        // store the required data for the view to a tombstone dictionary.
        private void SaveTombstone()
        {
            Storage.SetTombstoneKey(StorageFullScreenImageIndex, index);
            Storage.SetTombstoneKey(StorageFullScreenImagePivotIndex, oldPivotIndex);
            // Only strings survive into the tombstone. Bitmaps are nulled on the shared
            // ImageContent objects themselves, so any other holder of these objects loses them
            // too. RestoreTombstone reloads them only for custom-attributed images that have an
            // Href.
            foreach (var imageContent in imagesList.Where(ic => ic.Dimensions != null))
            {
                //Do not save Fullscreen or Thumbnail objects in tombs, since both are used for bitmap.                
                if (!(imageContent.Dimensions.Fullscreen is string))
                {
                    imageContent.Dimensions.Fullscreen = null;
                }
                if (!(imageContent.Dimensions.Thumbnail is string))
                {
                    imageContent.Dimensions.Thumbnail = null;
                }
            }
            Storage.SetTombstoneKey(StorageFullScreenImageData, imagesList);
        }

        // retrieves the data required for the view from a tombstone dictionary.
        private void RestoreTombstone()
        {
            // Missing keys keep the current field values.
            index = Storage.GetTombstoneValue<int>(StorageFullScreenImageIndex, index);
            oldPivotIndex = Storage.GetTombstoneValue<int>(StorageFullScreenImagePivotIndex, oldPivotIndex);
            imagesList = Storage.GetTombstoneValue<List<ImageContent>>(StorageFullScreenImageData, new List<ImageContent>());

            // restore dimensions if custom-attributed
            foreach (var imageContent in from imageContent in imagesList
                                         where null != imageContent.Dimensions
                                         where null == imageContent.Dimensions.Fullscreen || null == imageContent.Dimensions.Thumbnail
                                         where LocalizedResourceStrings.ADDPHOTO_CUSTOM_ATTRIBUTION == imageContent.Attribution && !string.IsNullOrEmpty(imageContent.Href)
                                         select imageContent)
            {
                // A read or decode failure skips that image and leaves its missing dimensions
                // null.
                try
                {
                    var imageData = Storage.ReadImage(imageContent.Href);
                    if (null != imageData)
                    {
                        var photo = new BitmapImage();
                        photo.SetSource(imageData);
                        imageData.Close();
                        // One bitmap serves as both the full-screen image and the thumbnail.
                        imageContent.Dimensions.Fullscreen = photo;
                        imageContent.Dimensions.Thumbnail = photo;
                    }
                }
                catch (Exception)
                {
                    //ignore
                }
        }

        }
        
        // remove the keys in the tombstone dictionary.
        private void ClearTombstone()
        {
            Storage.ClearTombstoneKey(StorageFullScreenImageIndex);
            Storage.ClearTombstoneKey(StorageFullScreenImagePivotIndex);
            Storage.ClearTombstoneKey(StorageFullScreenImageData);
        }

        private void OnImageOpened(object sender, System.Windows.RoutedEventArgs e)
        {
            var imageSender = sender as Image;

            var pivotIndex = GetImagePivotIndex(imageSender);
            if (pivotIndex != -1)
            {
                SetProgressIndicatorVisibility(pivotIndex, false);
            }
        }
        
        private void OnImageFailed(object sender, System.Windows.ExceptionRoutedEventArgs e)
        {
            var pivotIndex = GetImagePivotIndex(sender as Image);
            // Only a failure in the selected item shows the placeholder; a neighbour that fails
            // keeps its progress bar.
            if (-1 != pivotIndex && pivotIndex == GalleryPivot.SelectedIndex)
            {
                SetProgressIndicatorVisibility(pivotIndex, false);
                SetFailedImageVisibility(pivotIndex, true);
            }
        }

        private void OnOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            // LandscapeLeft and LandscapeRight are separate values from Landscape, so all three
            // are compared.
            var landscape = e.Orientation == PageOrientation.Landscape ||
                            e.Orientation == PageOrientation.LandscapeLeft ||
                            e.Orientation == PageOrientation.LandscapeRight;

            for (var i = 0; i < GalleryPivot.Items.Count; i++)
            {
                GetCaptionGrid(i).Visibility = landscape ? Visibility.Collapsed : Visibility.Visible;
                GetCaptionGrid(i, true).Visibility = landscape ? Visibility.Visible : Visibility.Collapsed;
            }            
        }

        /// <summary>
        /// This maps the named images back to pivot positions. It must match the item order that
        /// GetImageElement reads by index.
        /// </summary>
        private int GetImagePivotIndex(Image img)
        {
            if (img == Image0) return 0;
            if (img == Image1) return 1;
            if (img == Image2) return 2;
            return -1;
        }
    }
}

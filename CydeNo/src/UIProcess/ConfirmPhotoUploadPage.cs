namespace CydeNo.UIProcess
{
    using HERE.Account.Phone;
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Tasks;
    using CydeNo.i18n;
    using CydeNo.Navigation;
    using CydeNo.OneWorld;
    using CydeNo.Services;
    using CydeNo.UIComponents;
    using CydeNo.UIComponents.Helper;
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Net;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using System.Windows.Navigation;

    public partial class ConfirmPhotoUploadPage : PhoneApplicationPage
    {
        public const string PageUrl = "/CydeNo;component/UIProcess/ConfirmPhotoUploadPage.xaml";
        public const string ConfirmPhotoKey = "ConfirmPhotoFileName";
        private const string StorageUploadChooserTaskOpen = "StorageUploadChooserTaskOpen";
        private const string StorageUploadCreateLink = "StorageUploadCreateLink";

        private const int MaximumWidth = 1280;
        private const int PhotoQuality = 70;

        private readonly PhotoChooserTask photoChooserTask;
        private Stream photoStream;
        private string createLink;
        private string chosenFileName;
        private bool removePhotoFromStorage;
        private bool chooserOpened;
        private Guid uploadPhotoHandle;
        private int rotationAngle;

        public ConfirmPhotoUploadPage()
        {
            this.InitializeComponent();
            this.AppBar.IsVisible = false;

            this.photoChooserTask = new PhotoChooserTask { ShowCamera = true };
            this.photoChooserTask.Completed += this.OnPhotoChooserTaskCompleted;
            this.removePhotoFromStorage = true;
            this.LayoutRoot.FlowDirection = ScreenHelper.FlowDirection;
            this.Loaded += this.OnLoaded;
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            this.OrientationChanged -= this.OnOrientationChanged;
            this.OrientationChanged += this.OnOrientationChanged;

            if (e.NavigationMode == NavigationMode.New)
            {
                if (NavigationMessage.Current != null && NavigationMessage.Current.MessageType == NavigationMessageType.UploadPhoto)
                {
                    this.createLink = NavigationMessage.Current.MessageData as string;
                    NavigationMessage.Current = null;
                }

                // The create link and chooser state are persisted immediately because opening the
                // chooser can suspend the app and wipe all fields.
                this.SaveTombstone();

                if (AccountManager.AccountService.SignedInAccount != null)
                {
                    this.ShowPhotoChooser();
                }
                else
                {
                    // The short delay lets the current navigation finish before another navigation
                    // starts from inside OnNavigatedTo.
                    await Task.Delay(10);
                    AccountManager.NavigateToPage(HERE.Account.AccountPages.SignIn, this.NavigationService);  // @since 3.7.2, show sign in if it's not signed in
                }
            }
            else
            {
                // Navigating back from choosing photo task will result total loss of state in the ViewModel.
                // we need to keep a tombstone key for storing the create link and state of chooser (wasn't closed).
                this.RestoreTombstone();

                // Reset all animations.
                this.UploadImageTransform.Rotation = 0;

                // If tombstoned, reload chosen image.
                if (this.chooserOpened)
                {
                    // A non-empty name means the chooser returned a photo. An empty name means the
                    // user cancelled, so the page goes back.
                    if (!string.IsNullOrEmpty(this.chosenFileName))
                    {
                        this.AppBar.IsVisible = true;

                        if (AccountManager.AccountService.SignedInAccount == null)
                        {
                            await Task.Delay(10);

                            AccountManager.NavigateToPage(HERE.Account.AccountPages.SignIn, this.NavigationService);  // @since 3.7.2, show sign in if it's not signed in
                        }

                        this.LoadChosenImage();
                        VisualStateManager.GoToState(this, "Normal", false);
                    }
                    else
                    {
                        this.GoBack();
                    }
                }
                else
                {
                    // The chooser was not open, so it is reopened for a signed-in user. Otherwise
                    // the page returns to the previous page.
                    if (AccountManager.AccountService.SignedInAccount != null)
                    {
                        this.ShowPhotoChooser();
                    }
                    else
                    {
                        this.GoBack();
                    }
                }
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            this.rotationAngle = 0;
            this.UploadImageTransform.Rotation = 0;

            this.OrientationChanged -= this.OnOrientationChanged;

            // Leaving by Back discards an unconfirmed photo unless an upload or an Accepted result
            // has marked it to be kept.
            if (e.NavigationMode == NavigationMode.Back)
            {
                if (!string.IsNullOrEmpty(this.chosenFileName) && this.removePhotoFromStorage)
                {
                    string tempFilename = this.chosenFileName;
                    this.chosenFileName = string.Empty;
                    Storage.RemoveImage(tempFilename);
                }
            }
            else if (e.NavigationMode == NavigationMode.New)
            {
                // Save chosen image to storage for tomstone.
                // Possible scenario is when user selected a photo to be uploaded, and then received a notification.
                if (!string.IsNullOrEmpty(this.chosenFileName))
                {
                    Storage.SaveImage(this.chosenFileName, this.photoStream);
                }
            }

            // Cancel request if user navigates back.
            this.CancelUploadRequest();

            // Hide app bar.
            this.AppBar.IsVisible = false;
            // MovingOut hides both the content and the progress overlay so nothing stale shows
            // when the page returns.
            VisualStateManager.GoToState(this, "MovingOut", false);

            //Close the captured image stream
            if (this.photoStream != null)
            {
                this.photoStream.Close();
            }
        }

        /// <summary>
        /// If upload hasn't started, back should return to place page.
        /// If image is selected, back should return to photo chooser.
        /// Only after the upload has started can user confirm cancel.
        /// </summary>
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // While no account is loaded, back is left to the base behaviour, because opening the
            // chooser in that state fails.
            if(AccountManager.AccountService.SignedInAccount == null)  // @since 3.7.2, in loading account state, would cause crash if call show the open photo chooser task
                return;

            // @since 3.7.2, in loading account state, user cannot back
            if (!string.IsNullOrEmpty(this.chosenFileName) && this.removePhotoFromStorage)
            {
                string tempFilename = this.chosenFileName;
                this.chosenFileName = string.Empty;
                Storage.RemoveImage(tempFilename);
            }

            this.CancelUploadRequest();

            // Back after choosing a photo reopens the chooser instead of leaving the page. Leaving
            // happens only through GoBack.
            if (this.chooserOpened)
            {
                this.chooserOpened = false;
                this.ShowPhotoChooser();
            }

            // Don't call base.OnBackKeyPress(e) to prevent going back to previous page in OnNavigatedFrom.
            e.Cancel = true;
        }

        /// <summary>
        /// Resize bitmap to maximum width of <see cref="MaximumWidth"/>.
        /// </summary>
        /// <param name="source">Image source.</param>
        /// <returns>Resized bitmap.</returns>
        private static Stream ResizeBitmapToStream(WriteableBitmap source)
        {
            if (source == null || source.PixelWidth == 0 || source.PixelHeight == 0)
            {
                return null;
            }

            int maximumDimension = Math.Max(source.PixelWidth, source.PixelHeight);

            // Scale so the longer side becomes at most MaximumWidth, whatever the orientation. For
            // example, a 4000x3000 photo gives scale 1280/4000 = 0.32 and becomes 1280x960. An
            // image already within the limit keeps scale 1, so it is only re-encoded at
            // PhotoQuality.
            float scale = maximumDimension > MaximumWidth ? (float)MaximumWidth / maximumDimension : 1;

            return ImageManipulationHelper.ResizeBitmapToJpegStream(source, scale, PhotoQuality);
        }

        /// <summary>
        /// Opens the Phone Image Chooser task.
        /// </summary>
        private void ShowPhotoChooser()
        {
            // This guard prevents a second chooser from opening while one is already showing.
            if (this.chooserOpened)
            {
                return;
            }

            //@since 3.6.2 Hide bubble progress fix for WP8
            Dispatcher.BeginInvoke(() =>
            {
                LoadingGrid.Opacity = 0;
                LoadingText.Opacity = 0;
                SendingText.Opacity = 1;
            });
            // The flag is saved before Show because the app may be suspended as soon as the
            // chooser opens.
            this.chooserOpened = true;
            this.SaveTombstone();
            this.photoChooserTask.Show();
        }

        /// <summary>
        /// Load image from <see cref="Storage"/> and display it on the screen.
        /// </summary>
        private void LoadChosenImage()
        {
            if (this.photoStream == null)
            {
                return;
            }

            // A stream that can no longer be read is reloaded from storage by chosenFileName. A
            // null photoStream returns earlier, so storage is not consulted in that case.
            if (!this.photoStream.CanRead)
            {
                this.photoStream = Storage.ReadImage(this.chosenFileName);
            }

            if (this.photoStream == null || !this.photoStream.CanRead)
            {
                return;
            }

            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.SetSource(this.photoStream);
            this.UploadImage.Source = bitmapImage;
        }

        /// <summary>
        /// Goes back to the previous page.
        /// </summary>
        private void GoBack()
        {
            // With no back entry, nothing happens, and the chooser flag and tombstone stay
            // unchanged.
            if (!this.NavigationService.CanGoBack)
            {
                return;
            }

            // Set chooser opened flag here to prevent another popup from opening if user doesn't answer fast enough.
            this.chooserOpened = false;
            this.SaveTombstone();
            this.NavigationService.GoBack();
        }

        /// <summary>
        /// Resize the layout based on base control size.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Both limits use the smaller container side, so the image fits whether it is
            // displayed upright or turned by 90 degrees.
            this.UploadImage.MaxHeight = Math.Min(this.ImageGridContainer.ActualHeight, this.ImageGridContainer.ActualWidth);
            this.UploadImage.MaxWidth = Math.Min(this.ImageGridContainer.ActualHeight, this.ImageGridContainer.ActualWidth);
        }

        /// <summary>
        /// Callback from Photo Chooser Task.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Photo Results.</param>
        private void OnPhotoChooserTaskCompleted(object sender, PhotoResult e)
        {
            this.chosenFileName = string.Empty;

            // A cancelled chooser or one without a file leaves chosenFileName empty. OnNavigatedTo
            // treats that as a reason to go back.
            if (e.TaskResult != TaskResult.OK || string.IsNullOrEmpty(e.OriginalFileName))
            {
                this.photoStream = null;
                return;
            }

            // Backslashes are stripped so the path becomes one flat name used as the storage key
            // and the upload file name.
            this.chosenFileName = e.OriginalFileName.Replace("\\", string.Empty);
            try
            {
                //Iterate through stream multiple times to fetch media details.
                WriteableBitmap readBitmap = MediaManipulationHelper.StreamToBitmap(e.ChosenPhoto);
                this.photoStream = ConfirmPhotoUploadPage.ResizeBitmapToStream(readBitmap);
                WriteableBitmap wb = MediaManipulationHelper.StreamToBitmap(this.photoStream);
                long kbytes = this.photoStream.Length / 1024 / 1024;
                if (kbytes > 10)
                {
                    this.HandleFileErrors(LocalizedResourceStrings.UPLOAD_PHOTO_FILE_SIZE_TOO_BIG_CAPTION_MESSAGE);
                }
                else if (Math.Min(wb.PixelHeight, wb.PixelWidth) < 50)
                {
                    this.HandleFileErrors(LocalizedResourceStrings.UPLOAD_PHOTO_DIMENSIONS_TOO_SMALL_MESSAGE);
                }
            }
            catch (Exception)
            {
                if (this.photoStream != null)
                {
                    //Close stream if we are unable to manipulate media file.
                    this.photoStream.Close();
                    this.photoStream = null;
                }

                this.HandleFileErrors(LocalizedResourceStrings.UPLOAD_PHOTO_WRONG_FILE_TYPE_MESSAGE);
            }
        }

        /// <summary>
        /// Cancel upload request when APP goes back to background.
        /// </summary>
        private void CancelUploadRequest()
        {
            // Guid.Empty marks that no upload is pending.
            if (this.uploadPhotoHandle == Guid.Empty)
            {
                return;
            }

            PlaceService.Current.CancelRequest(this.uploadPhotoHandle);
            this.uploadPhotoHandle = Guid.Empty;
        }

        /// <summary>
        /// Handles and shows the file error.
        /// Callback for upload failures as well as file size and dimension checking.
        /// </summary>
        /// <param name="message">Message to show to user.</param>
        private void HandleFileErrors(string message)
        {
            this.CancelUploadRequest();
            // The message box and navigation are marshalled to the UI thread because this is also
            // reached from upload callbacks.
            this.Dispatcher.BeginInvoke(() =>
            {
                MessageBox.Show(message, LocalizedResourceStrings.UPLOAD_PHOTO_WRONG_FILE_CAPTION, MessageBoxButton.OK);
                // Go back if we are unable to handle file.
                this.GoBack();
            });
        }

        /// <summary>
        /// Callback after Upload Photo request is completed.
        /// We need to navigate back to original page to reload geolocation link since we
        /// modified it by uploading photo.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Communication Result.</param>
        private void OnUploadPhotoCompleted(object sender, CydeNo.Services.CommunicationResultArgs e)
        {
            // Clearing the handle first means a later CancelUploadRequest, such as the one in
            // OnNavigatedFrom during GoBack, does not cancel a request that has already finished.
            this.uploadPhotoHandle = Guid.Empty;
            CydeNo.Services.Storage.SetTombstoneKey("StorageIncompletePhotoUploadTombstoneKey", false);
            // Unsubscribe here so each upload is paired with exactly one subscription from
            // OnConfirmClicked.
            CydeNo.Services.PlaceService.Current.ResultReceived -= this.OnPlacesResultReceived;

            bool uploaded = (e.StatusCode == HttpStatusCode.Created || e.StatusCode == HttpStatusCode.Accepted);
            // This is set before the dispatched block runs, so a failed upload lets the stored
            // copy be removed on a later back navigation. The block then narrows this for
            // successful uploads.
            this.removePhotoFromStorage = !uploaded;

            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (uploaded)
                {
                    // Keep photo in storage if the file has been tombstoned.
                    this.removePhotoFromStorage = e.StatusCode == HttpStatusCode.Accepted;
                    if (this.NavigationService.CanGoBack)
                    {
                        this.NavigationService.GoBack();
                    }
                }
                else
                {
                    VisualStateManager.GoToState(this, "Normal", false);
                    this.ApplicationBar.IsVisible = true;
                    PlacesHelper.ShowUploadContentFailedMessage(e);
                }
            });
        }

        /// <summary>
        /// Callback of Places search request.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Communication Result.</param>
        private void OnPlacesResultReceived(object sender, CommunicationResultArgs e)
        {
            // Make sure request ID is the same as requested and request is for photo upload.
            if (e.RequestType == CommunicationRequestType.UploadPhoto && this.uploadPhotoHandle == e.RequestTicket)
            {
                this.OnUploadPhotoCompleted(sender, e);
            }
        }

        /// <summary>
        /// Upload photo to backend if user taps into OK button/AppBar icon.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void OnConfirmClicked(object sender, EventArgs e)
        {
            if (this.photoStream == null || string.IsNullOrEmpty(this.createLink))
            {
                return;
            }

            Stream stream = new MemoryStream();

            // Reset stream position before copying, otherwise it will continue to null.
            if (this.photoStream.CanRead)
            {
                // The image is saved to storage first so it can be read back after the app is
                // suspended. Position is then reset because saving leaves the stream at its end,
                // and CopyTo would copy nothing.
                Storage.SaveImage(this.chosenFileName, this.photoStream);

                this.photoStream.Position = 0;
                this.photoStream.CopyTo(stream);
            }
            else
            {
                Stream st = Storage.ReadImage(this.chosenFileName);
                if (st != null && st.CanRead)
                {
                    st.CopyTo(stream);
                }
            }

            // This covers an empty or missing stored image. In that case nothing is uploaded and
            // the page stays as it is.
            if (!stream.CanRead || stream.Length <= 0)
            {
                return;
            }

            // After confirming, the stored photo must survive navigation away while the upload may
            // still be pending.
            this.removePhotoFromStorage = false;

            string token = AccountManager.AccountService.SignedInAccount.Token;
            // A fresh handle for each upload lets replies to earlier or cancelled uploads be
            // ignored.
            this.uploadPhotoHandle = Guid.NewGuid();
            VisualStateManager.GoToState(this, "Loading", false);
            this.ApplicationBar.IsVisible = false;
            // Subscribe before starting the upload so a fast reply is not missed.
            PlaceService.Current.ResultReceived += this.OnPlacesResultReceived;
            PlaceService.Current.UploadPhoto(this.uploadPhotoHandle, this.createLink, token, stream, new PlaceUploadMetaData("photo", this.chosenFileName));
        }

        /// <summary>
        /// Return back to upload confirmation view model and reset animation states.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void OnCancelClicked(object sender, EventArgs e)
        {
            this.GoBack();
        }

        /// <summary>
        /// Rotate clicked.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void OnRotateClicked(object sender, EventArgs e)
        {
            if (this.UploadImage == null || this.UploadImage.Source == null)
            {
                return;
            }

            WriteableBitmap writeableBitmap = ImageManipulationHelper.RotateImage(MediaManipulationHelper.StreamToBitmap(this.photoStream));

            if (writeableBitmap == null)
            {
                return;
            }

            // Rotation steps clockwise in 90 degree increments and wraps at a full turn, so it
            // stays within 0, 90, 180 and 270. For example, 270 becomes (90 + 270) % 360 = 0.
            this.rotationAngle = (90 + this.rotationAngle) % 360;

            // The rotated bitmap replaces photoStream, so the upload sends the rotated pixels. The
            // display rotation is only an animation over the image that is already shown.
            this.photoStream = ResizeBitmapToStream(writeableBitmap);
            this.RotateDisplayImage(this.rotationAngle);
        }

        /// <summary>
        /// Apply rotation angle to displayed image and update stream.
        /// Use rotation animation transform.
        /// </summary>
        /// <param name="targetAngle">Target angle to be used for the rotation transformation.</param>
        private void RotateDisplayImage(int targetAngle)
        {
            // Start 90 degrees before end target angle to make the animation appear face is rotated clockwise 90 degree.
            RotateAnimation.From = targetAngle - 90;
            RotateAnimation.To = targetAngle;

            // The handler detaches itself so repeated rotations never stack Completed
            // subscriptions. Until the animation ends, the rotate button stays disabled so the
            // angle and stream cannot run ahead of the animation.
            EventHandler handler = null;
            handler = (s, args) =>
            {
                this.ImageRotate.Completed -= handler;
                this.RotateAppBarButton.IsEnabled = true;
            };

            this.ImageRotate.Completed += handler;
            this.ImageRotate.Begin();
            this.RotateAppBarButton.IsEnabled = false;
        }

        /// <summary>
        /// Toggles the visibility of the hint text block between portrait and landscape
        /// depending on the orientation of the device.
        /// </summary>
        /// <param name="sender"> Event sender</param>
        /// <param name="e"> OrientationChangedEventart</param>
        private void OnOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            bool isPortraitOrientation = e.Orientation == PageOrientation.Portrait
                                       || e.Orientation == PageOrientation.PortraitUp
                                       || e.Orientation == PageOrientation.PortraitDown;
            this.PortraitTextGrid.Visibility = isPortraitOrientation ? Visibility.Collapsed : Visibility.Visible;
        }

        private void RestoreTombstone()
        {
            this.chooserOpened = Storage.GetTombstoneValue<bool>(StorageUploadChooserTaskOpen, false);
            this.createLink = Storage.GetTombstoneValue<string>(StorageUploadCreateLink, string.Empty);
        }

        private void SaveTombstone()
        {
            Storage.SetTombstoneKey(StorageUploadChooserTaskOpen, this.chooserOpened);
            Storage.SetTombstoneKey(StorageUploadCreateLink, this.createLink);
        }
    }
}

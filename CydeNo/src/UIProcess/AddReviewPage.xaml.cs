/*
 * Lets a signed-in user set a star rating, write a review and upload it through the shared
 * PlaceService. A new navigation takes the upload link from NavigationMessage, stores it for
 * tombstoning and sends the user to sign-in when no account is signed in; a return navigation
 * restores the link instead. SendReview subscribes to ResultReceived and tags the upload with a
 * fresh Guid; the result handler filters on that Guid, unsubscribes and, on the UI thread, goes
 * back on success or shows a failure. Event handlers are attached in OnNavigatedTo and detached in
 * OnNavigatedFrom, so each visit subscribes once.
 */
using HERE.Account;
using HERE.Account.Phone;
using HERE.Analytics.Phone;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using CydeNo.Extensions;
using CydeNo.Navigation;
using CydeNo.OneWorld;
using CydeNo.UIComponents;
using CydeNo.UIComponents.Helper;
using CydeNo.UIProcess.ViewModels;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Globalization;


namespace CydeNo.UIProcess
{
    public partial class AddReviewPage : PhoneApplicationPage
    {
        public const string PageUrl = "/CydeNo;component/UIProcess/AddReviewPage.xaml";

        /// <summary>
        /// Storage key that keeps createLink across tombstoning, written by SaveTombstone and read
        /// by RestoreTombstone.
        /// </summary>
        private const string StorageUploadCreateLink = "StorageUploadCreateLink";

        private readonly AddReviewViewModel model;
        /// <summary>
        /// Guid.Empty means no upload is pending; OnCancelClicked and the result handlers test and
        /// reset it.
        /// </summary>
        private Guid reviewUploadRequestHandle = Guid.Empty;
        private bool navigateBack;
        private string createLink;
        /// <summary>
        /// Last text accepted by OnReviewTextBoxTextChanged, used to skip repeated change events
        /// and to restore the text after rating gestures.
        /// </summary>
        string oldText;
        /// <summary>
        /// Position within the rating control where the current drag started.
        /// </summary>
        private double ratingDragStartX;

        public AddReviewPage()
        {
            InitializeComponent();
            model = new AddReviewViewModel();
            LayoutRoot.DataContext = model;

            this.LayoutRoot.FlowDirection = ScreenHelper.FlowDirection;

        }

        protected async override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            this.BindEvents();
            if (e.NavigationMode == NavigationMode.New)
            {

                if (NavigationMessage.Current != null &&
                    NavigationMessage.Current.MessageType == NavigationMessageType.AddReview)
                {
                    createLink = NavigationMessage.Current.MessageData as string;
                    // Clearing the message consumes it, so a later page does not read the same
                    // link.
                    NavigationMessage.Current = null;
                }
                // Saved on every new navigation so RestoreTombstone can recover the link if the
                // page is recreated.
                SaveTombstone();

                if (AccountManager.AccountService.SignedInAccount == null)
                {
                    try
                    {
                        // The await lets OnNavigatedTo return before the sign-in navigation
                        // starts; any exception from that navigation is swallowed.
                        await Task.Delay(10);
                        AccountManager.NavigateToPage(AccountPages.ChooseSignInOption,
                            this.NavigationService);
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            else
            {
                if (navigateBack)
                {
                    if (this.NavigationService.CanGoBack)
                    {
                        this.NavigationService.GoBack();
                    }
                }
                else
                {
                    // On a return navigation the in-memory link may be lost, so it is reloaded
                    // from storage, empty if none was saved.
                    this.RestoreTombstone();
                }
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // Detaching here keeps the next OnNavigatedTo from attaching each handler a second
            // time.
            this.UnbindEvents();
        }

        private void BindEvents()
        {
            Rating.Tap += OnRatingTapped;
            Rating.ManipulationStarted += OnRatingManipulationStarted;
            Rating.ManipulationCompleted += OnRatingManipulationCompleted;
            ReviewTextBox.GotFocus += OnReviewTextBoxGotFocus;
            ReviewTextBox.TextChanged += OnReviewTextBoxTextChanged;

            ReviewTextBoxGrid.Tap += OnAddReviewTextBoxTapped;

            // bug in window phone 8 when the phone is in the landscape mode
            Rating.ManipulationDelta += OnRatingDragged;
        }

        private void UnbindEvents()
        {
            Rating.Tap -= OnRatingTapped;
            Rating.ManipulationStarted -= OnRatingManipulationStarted;
            Rating.ManipulationCompleted -= OnRatingManipulationCompleted;
            ReviewTextBox.GotFocus -= OnReviewTextBoxGotFocus;
            ReviewTextBox.TextChanged -= OnReviewTextBoxTextChanged;
            ReviewTextBoxGrid.Tap -= OnAddReviewTextBoxTapped;

            // bug in window phone 8 when the phone is in the landscape mode
            Rating.ManipulationDelta -= OnRatingDragged;
        }

        private void SendReview()
        {
            string review = ReviewTextBox.Text.Trim();

            // Whitespace-only text counts as empty: the box is cleared and nothing is sent.
            if (String.IsNullOrEmpty(review))
            {
                ReviewTextBox.Text = string.Empty;
                return;
            }
            VisualStateManager.GoToState(this, "Loading", false);

            ReviewTextBox.IsEnabled = false;
            ReviewTextBox.IsEnabled = true;

            CydeNo.Services.Entities.Place.ReviewContent reviewContent = new CydeNo.Services.Entities.Place.ReviewContent()
            {
                Date = DateTime.Now.ToString(CultureInfo.InvariantCulture),
                Rating = this.model.UserRating,
                Description = review
            };

            string token = AccountManager.AccountService.SignedInAccount.Token;
            // Subscribing before the upload starts ensures the result cannot arrive unobserved.
            Services.PlaceService.Current.ResultReceived += OnPlacesResultReceived;
            // The shared service raises results for every request, so this ticket picks out this
            // upload's result.
            reviewUploadRequestHandle = Guid.NewGuid();
            Services.PlaceService.Current.UploadReview(reviewUploadRequestHandle,
                createLink, token, string.Empty, review, (int)this.model.UserRating, new Services.PlaceUploadMetaData("review",
                    reviewContent));
        }

        private void OnPlacesResultReceived(object sender, Services.CommunicationResultArgs e)
        {
            // Results of other request types or other tickets are ignored and leave the
            // subscription in place.
            if (e.RequestType == Services.CommunicationRequestType.UploadReview && reviewUploadRequestHandle == e.RequestTicket)
            {
                this.OnUploadReviewCompleted(sender, e);
            }


        }

        private void OnUploadReviewCompleted(object sender, Services.CommunicationResultArgs e)
        {
            reviewUploadRequestHandle = Guid.Empty;
            Services.Storage.SetTombstoneKey("StorageIncompleteReviewUploadTombstoneKey", false);
            Services.PlaceService.Current.ResultReceived -= OnPlacesResultReceived;
            // UI work is marshalled to the UI thread through the dispatcher.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                // Only 201 or 202 count as success; any other code, such as 400, returns the page
                // to "Normal" and shows the failure message.
                bool success = (int)e.StatusCode == 201 || (int)e.StatusCode == 202;
                if (success)
                {
                    // Only while this page is still shown: after the user left it, going back
                    // would leave the page now on screen.
                    if (Application.Current.GetCurrentPage() == this && this.NavigationService.CanGoBack)
                    {
                        this.NavigationService.GoBack();
                    }
                }
                else
                {
                    VisualStateManager.GoToState(this, "Normal", false);
                    PlacesHelper.ShowUploadContentFailedMessage(e);
                }
            });
        }
        #region event handlers
        private void OnReviewTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            FlashRatingStoryboard.Stop();
        }

        private void OnAddReviewTextBoxTapped(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // While the model keeps the text box disabled, tapping it flashes the rating control
            // instead.
            if (!model.TextBoxEnabled)
                FlashRatingStoryboard.Begin();
        }

        private void OnRatingTapped(object sender, System.Windows.Input.GestureEventArgs e)
        {
            model.SetRating(e.GetPosition(Rating).X, Rating.Width);
            // Restoring the last accepted text matches oldText, so the text-changed handler
            // returns early.
            ReviewTextBox.Text = oldText ?? string.Empty;
        }

        /// <summary>
        /// Fix bug in Windows Phone 8, when the app go to landscape mode,
        /// this event is raised when rotating the star and the star will be rotated too much
        /// </summary>
        private void OnRatingDragged(object sender, System.Windows.Input.ManipulationDeltaEventArgs e)
        {
            // The position is where the drag started within the control plus its total translation.
            model.SetRating(ratingDragStartX + e.CumulativeManipulation.Translation.X, Rating.Width);
            ReviewTextBox.Text = oldText ?? string.Empty;
        }

        private void OnRatingManipulationStarted(object sender, System.Windows.Input.ManipulationStartedEventArgs e)
        {
            // The origin is converted from the container's coordinates into Rating's own, so
            // adding the drag translation gives a position within the control.
            ratingDragStartX = e.ManipulationContainer.TransformToVisual(Rating).Transform(e.ManipulationOrigin).X;
            FlashRatingStoryboard.Stop();
        }

        private void OnRatingManipulationCompleted(object sender, System.Windows.Input.ManipulationCompletedEventArgs e)
        {
            // After a rating drag ends, focus moves to the text box for writing the review.
            ReviewTextBox.Focus();
        }

        private void OnCancelClicked(object sender, EventArgs e)
        {
            // The handler is removed before cancelling so a late result cannot start a navigation
            // from this page.
            if (reviewUploadRequestHandle != Guid.Empty)
            {
                Services.PlaceService.Current.ResultReceived -= OnPlacesResultReceived;
                // cancel if it's running
                Services.PlaceService.Current.CancelRequest(reviewUploadRequestHandle);
                reviewUploadRequestHandle = Guid.Empty;
            }

            if (this.NavigationService.CanGoBack)
            {
                this.NavigationService.GoBack();
            }
        }

        private async void OnSendClicked(object sender, EventArgs e)
        {
            try
            {
                // Without a signed-in account the user goes to sign-in instead of uploading;
                // exceptions are swallowed.
                if (AccountManager.AccountService.SignedInAccount != null)
                {
                    SendReview();
                }
                else
                {
                    await Task.Delay(10);
                    AccountManager.NavigateToPage(AccountPages.ChooseSignInOption,
                        this.NavigationService);
                }
            }
            catch(Exception)
            {

            }

        }
        private void OnReviewTextBoxTextChanged(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;

            // Returns early when the box is disabled or the text equals the last accepted text,
            // which covers restores made by the rating handlers.
            if (textBox == null || !model.TextBoxEnabled || oldText == textBox.Text)
                return;

            // With MaxCharacters of 5, typing "abcdef" leaves "abcde" with the caret after the
            // last character.
            if (textBox.Text.Length > model.MaxCharacters)
            {
                textBox.Text = textBox.Text.Substring(0, model.MaxCharacters);
                textBox.SelectionStart = model.MaxCharacters;
            }

            var prevSendEnabled = model.SendEnabled;

            string changedState = model.HandleReviewTextChanged(textBox.Text);

            // The model returns the visual state name; transitions animate only when SendEnabled
            // flipped.
            VisualStateManager.GoToState(this, changedState, prevSendEnabled != model.SendEnabled);

            // Recorded after any truncation, so oldText holds the text as it stands in the box.
            oldText = textBox.Text;
        }
        #endregion

        private void RestoreTombstone()
        {
            createLink = Services.Storage.GetTombstoneValue(AddReviewPage.StorageUploadCreateLink, string.Empty);
        }

        private void SaveTombstone()
        {
            Services.Storage.SetTombstoneKey(AddReviewPage.StorageUploadCreateLink, createLink);
        }
    }
}

/*
 * Keeps a car-location details page in step with a stored model of the car's note and photo. Setup
 * loads the model from MyCarLocationStore, hands it to the page, creates the camera task and wires
 * the page events; every handler relies on the fields Setup assigns, so Setup must run first. The
 * model is saved when the user leaves the page and each time the note loses focus, and a new photo
 * is stored as soon as the camera returns it. The image is reloaded each time the page is shown
 * and released when the user leaves it. Changes to the note or image are logged to analytics until
 * the page is removed from the journal.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Navigation;
using System.Windows.Media.Imaging;

using Microsoft.Phone.Tasks;

using Drive.FrameworkExtensions;
using Drive.Entities;
using Drive.Pages;
using Drive.Pages.Interfaces;
using Drive.Services;
using Drive.Utils;
using Drive.Services.Interfaces;
using System.Windows.Input;


namespace Drive.Presenters.Pages
{
    public class MyCarLocationDetailsPagePresenter : ApplicationPagePresenter
    {
        //////////////////////////////////////////////////////////////////////
        #region Private vars

        private IMyCarLocationDetailsPage myCarLocationDetailsPage;
        /// <summary>
        /// The page binds to this instance, and the handlers edit and save this same instance, so
        /// edits on either side reach the store through SaveModel.
        /// </summary>
        private MyCarLocationModel myCarLocationModel;

        private CameraCaptureTask cameraCaptureTask;

        #endregion // Private vars
        //////////////////////////////////////////////////////////////////////
        #region Public methods

        public override void Setup(Drive.FrameworkExtensions.IPage page)
        {
            // The cast throws if the page does not implement IMyCarLocationDetailsPage.
            myCarLocationDetailsPage = (IMyCarLocationDetailsPage)page;

            //get model
            myCarLocationModel = GetModel();
            // This subscription is removed only in OnRemovedFromJournal.
            myCarLocationModel.PropertyChanged += OnDetailsChanged;

            //set model to the page
            myCarLocationDetailsPage.Model = myCarLocationModel;

            // Init runs before the events are wired, so cameraCaptureTask already exists when
            // OnCarImageTap first runs.
            Init();
            SubscribeToPageEvents();
        }

        #endregion // Public methods
        //////////////////////////////////////////////////////////////////////
        #region Private methods
       
        private void Init()
        {
            InitCameraTask();
        }

        private void SubscribeToPageEvents()
        {
            myCarLocationDetailsPage.NavigatedFrom += OnNavigatedFrom;
            myCarLocationDetailsPage.NavigatedTo += OnNavigatedTo;
            myCarLocationDetailsPage.CarNoteLostFocus += OnCarNoteLostFocus;
            myCarLocationDetailsPage.CarNoteGotFocus += OnCarNoteGotFocus;
            myCarLocationDetailsPage.CarImageOnTap += OnCarImageTap;
            myCarLocationDetailsPage.CarImageClearButtonClicked += OnCarImageClearButtonClicked;
            myCarLocationDetailsPage.CarNoteClearButtonClicked += OnCarNoteClearButtonClicked;
            myCarLocationDetailsPage.RemovedFromJournal += OnRemovedFromJournal;
        }

        private void OnRemovedFromJournal(object sender, JournalEntryRemovedEventArgs e)
        {
            // This detaches the presenter from the model, so later changes to the model are no
            // longer logged to analytics.
            myCarLocationModel.PropertyChanged -= OnDetailsChanged;
        }

        /// <summary>
        /// Get model from CarInfoStorage
        /// </summary>
        private MyCarLocationModel GetModel()
        {
            MyCarLocationStore carStore = new MyCarLocationStore();
            return carStore.GetCarLocationModel();
        }

        /// <summary>
        /// Save model to CarInfoStorage
        /// </summary>
        private static void SaveModel(MyCarLocationModel model)
        {
            // A null model is skipped without touching the store.
            if (model == null)
            {
                return;
            }

            MyCarLocationStore carStore = new MyCarLocationStore();
            carStore.SaveCarDetails(model);
        }

        /// <summary>
        /// Handles onNavigatedTo event
        /// Re-initiate car image from isolated storage
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnNavigatedTo(object sender, NavigationEventArgs e)
        {
            MyCarLocationStore carStore = new MyCarLocationStore();
            // The image is read from the store on each visit because OnNavigatedFrom clears it
            // from the page.
            BitmapImage carImage = carStore.LoadCarImage();
            myCarLocationDetailsPage.SetCarImage(carImage);
        }

        /// <summary>
        /// Handles onNavigatedFrom event
        /// Saves the model and releases car image
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnNavigatedFrom(object sender, NavigationEventArgs e)
        {
            SaveModel(myCarLocationModel);
            myCarLocationDetailsPage.ClearCarImage();
        }
        
        /// <summary>
        /// Handles car image on tap event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCarImageTap(object sender, GestureEventArgs e)
        {
           
            // With no image, the camera opens. With an image, the viewer page is opened on the
            // stored jpg file.
            if (!myCarLocationDetailsPage.HasCarImage())
            {
                cameraCaptureTask.Show();
            }
            else
            {
                //show larger image
                NavigationHelper.Navigate(@"/Pages/ImageViewerPage.xaml?ImageSource=isostore:/CarLocation.Image.jpg");
            }
            
        }

        //Clear car image
        private void OnCarImageClearButtonClicked(object s, RoutedEventArgs e)
        {
            // This clears both the page and the stored file but leaves the model unchanged, so the
            // next OnNavigatedTo finds no image.
            myCarLocationDetailsPage.ClearCarImage();
            MyCarLocationStore carStore = new MyCarLocationStore();
            carStore.DeleteCarImage();
        }

        //Clear car note
        private void OnCarNoteClearButtonClicked(object s, RoutedEventArgs e)
        {
            // Null is the empty state outside editing; OnCarNoteGotFocus turns it into an empty
            // string again when the user edits.
            myCarLocationModel.CarNote = null;
        }

        //Set CarNote to string.empty to show the textbox hint
        private void OnCarNoteGotFocus(object sender, RoutedEventArgs e)
        {            
            // Only null becomes empty, so a note that has text is left as it is.
            if (myCarLocationModel.CarNote == null)
            {
                myCarLocationModel.CarNote = string.Empty;
            }
        }

        //If nothing entered in CarNote, sets CarNote to null
        private void OnCarNoteLostFocus(object sender, RoutedEventArgs e)
        {
            // This reads the page's text, not the model. An empty box is stored as null, which
            // pairs with the change made in OnCarNoteGotFocus.
            if (myCarLocationDetailsPage.CarNote == string.Empty)
            {
                myCarLocationModel.CarNote = null;
            }
            // The model is saved on every loss of focus, even when the note did not change.
            SaveModel(myCarLocationModel);
        }

        /// <summary>
        /// Initiate cameraCaptureTask. 
        /// </summary>
        private void InitCameraTask()
        {
            cameraCaptureTask = new CameraCaptureTask();
            cameraCaptureTask.Completed += CameraCaptureTask_Completed;
        }

        /// <summary>
        /// Handle the photo chosen event in cameraCaptureTask.
        /// Save the car image in Isolated Storage
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CameraCaptureTask_Completed(object sender, PhotoResult e)
        {
            // A cancelled or failed capture returns here, so any stored image and the page stay as
            // they were.
            if (e.TaskResult != TaskResult.OK){
                return;
            }

            MyCarLocationStore carStore = new MyCarLocationStore();
            carStore.SaveCarImage(e.ChosenPhoto);

            // The image shown comes from the stream the camera returned, not from a fresh read of
            // storage.
            BitmapImage carImage = carStore.LoadCarImage(e.ChosenPhoto);
            myCarLocationDetailsPage.SetCarImage(carImage);

            e.ChosenPhoto.Flush();
        }

        private void OnDetailsChanged(object sender, PropertyChangedEventArgs e)
        {
            var details = (MyCarLocationModel)sender;
            // && binds tighter than ||, so any CarImage change is logged, but a CarNote change is
            // logged only when the new note has text. Clearing the note to null logs nothing.
            if (e.PropertyName == "CarNote" &&
                !string.IsNullOrEmpty(details.CarNote)
                || e.PropertyName == "CarImage")
            {

                analytics.LogEvent("Car_Position_details_updated", 0);
            }
        }

        #endregion // Private methods

        /// <summary>
        /// The field initializer runs when the presenter is built, before Setup, so the service is
        /// in place before any change can reach OnDetailsChanged.
        /// </summary>
        IAnalyticsService analytics = ApplicationContext.Services.Analytics;


    }
}

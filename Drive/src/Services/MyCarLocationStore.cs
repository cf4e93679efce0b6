/*
 * Keeps the single saved car location as an XML file and its photo as a separate file in isolated
 * storage, delegating all I/O to FileManager.
 */
using System.IO;
using System.Windows.Media.Imaging;
using Drive.Entities;

namespace Drive.Services
{
    public class MyCarLocationStore : IMyCarLocationStore
    {
        private const string CarImageFilename = "CarLocation.Image.jpg";
        private const string CarLocationModelFilename = "CarLocation.Model.xml";

        public MyCarLocationModel GetCarLocationModel()
        {
            MyCarLocationModel LocationModel = null;

            if (FileManager.FileExists(CarLocationModelFilename))
            {
                LocationModel = FileManager.ReadFromFile<MyCarLocationModel>(CarLocationModelFilename);
            }

            // A missing or unreadable model file yields a new empty model, so callers never
            // receive null.
            return LocationModel ?? new MyCarLocationModel();
        }

        public void SaveCarDetails(MyCarLocationModel myCarLocationModel)
        {
            // The success flag from FileManager is discarded, so a failed save goes unnoticed.
            FileManager.SaveToFile(CarLocationModelFilename, myCarLocationModel);
        }

        public void SaveCarImage(Stream imageStream)
        {
            FileManager.SaveToFile(imageStream, CarImageFilename);
        }

        /// <summary>
        /// Rewinds the given stream before decoding, so a photo stream that was already saved to
        /// storage can still be displayed.
        /// </summary>
        public BitmapImage LoadCarImage(Stream imageStream)
        {
            return FileManager.LoadImage(imageStream);
        }

        public BitmapImage LoadCarImage()
        {
            return FileManager.LoadImage(CarImageFilename);
        }

        public void DeleteCarImage()
        {
            if (FileManager.FileExists(CarImageFilename))
            {
                FileManager.DeleteFile(CarImageFilename);
            }
        }
    }
}

/*
 * Stores a car location model and its photo; the image is saved from a stream and loaded either
 * from a given stream or from the stored copy.
 */
using System.IO;
using System.Windows.Media.Imaging;
using Drive.Entities;

namespace Drive.Services
{
    public interface IMyCarLocationStore
    {
        MyCarLocationModel GetCarLocationModel();
        void SaveCarDetails(MyCarLocationModel myCarLocationModel);
        void SaveCarImage(Stream imageStream);
        BitmapImage LoadCarImage(Stream imageStream);
        BitmapImage LoadCarImage();
        void DeleteCarImage();
    }
}

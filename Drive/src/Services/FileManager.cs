/*
 * Wraps the application's isolated storage with helpers to test, delete, read and write files, and
 * to build BitmapImage objects from a stream or a stored file. Objects are saved as XML through
 * XmlSerializer, and raw data is saved by copying a stream. Each call opens the application's user
 * store for itself, so no state is kept between calls. Every helper except LoadImage(Stream)
 * catches exceptions and reports failure as false, default(T) or null.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;

namespace Drive.Services
{
    public static class FileManager
    {
        public static bool FileExists(string filename)
        {
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Any storage error is reported as the file being absent rather than thrown.
                try
                {
                    return iso.FileExists(filename);
                }
                catch
                {
                    return false;
                }
            }
        }

        public static bool DeleteFile(string filename)
        {
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                try
                {
                    // Returns false both when the file is missing and when deletion fails, so
                    // callers cannot tell the two apart from the result.
                    if (iso.FileExists(filename))
                    {
                        iso.DeleteFile(filename);
                        return true;
                    }
                    return false;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns default(T), which is null for reference types, when the file is missing,
        /// unreadable or not valid XML for T. MyCarLocationStore falls back to a new model in that
        /// case.
        /// </summary>
        public static T ReadFromFile<T>(string filename)
        {
            try
            {
                IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication();
                using (IsolatedStorageFileStream fileStream = iso.OpenFile(filename, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(T));
                    return (T)serializer.Deserialize(fileStream);
                }
            }
            catch
            {
                return default(T);
            }
        }

        public static bool SaveToFile<T>(string filename, T obj)
        {
            try
            {
                IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication();

                // FileMode.Create truncates an existing file, so each save replaces the previous
                // contents entirely.
                using (IsolatedStorageFileStream fileStream = iso.OpenFile(filename, FileMode.Create, FileAccess.Write))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(T));
                    serializer.Serialize(fileStream, obj);
                    fileStream.Close();
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool SaveToFile(Stream originStream, string filename)
        {
            try
            {
                using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (IsolatedStorageFileStream fileStream = iso.OpenFile(filename, FileMode.Create, FileAccess.Write))
                    {
                        // CopyTo starts at the source stream's current position, so a stream
                        // already read to its end writes an empty file.
                        originStream.CopyTo(fileStream);
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        public static BitmapImage LoadImage(Stream imageStream)
        {
            // Rewinding lets a stream that was just copied to storage be decoded from its start.
            // The stream must support seeking, and errors here are not caught.
            imageStream.Seek(0, SeekOrigin.Begin);
            BitmapImage image = new BitmapImage();
            image.SetSource(imageStream);
            return image;
        }

        public static BitmapImage LoadImage(string filename)
        {
            try
            {
                using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (IsolatedStorageFileStream fileStream = iso.OpenFile(filename, FileMode.Open, FileAccess.Read))
                    {
                        BitmapImage image = new BitmapImage();
                        image.SetSource(fileStream);
                        return image;
                    }
                }
            }
            catch
            {
                return null;
            }
        }
    }
}

/*
 * Persists search history as a text file in isolated storage, one item per line, with every method
 * serializing file access through one named mutex. Save rewrites the file from each item's
 * ToString, Read rebuilds items from each line, and IsEmpty calls Read while already holding the
 * mutex, relying on the owning thread being able to acquire it again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading;
using Drive.Entities;
using Drive.FrameworkExtensions;
using Drive.Utils;
using Drive.Model;

namespace Drive.Services
{
    public class SearchHistoryDB
    {
        public const string SEARCH_HISTORY_FILENAME = "SearchHistory.txt";
        private static Mutex mutex = new Mutex(false, "SearchHistoryMutex");

        public static void Save(IList<SearchHistoryItem> searchHistory)
        {
            try
            {
                mutex.WaitOne();
                using ( IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication() )
                {
                    using ( var stream = new IsolatedStorageFileStream(SEARCH_HISTORY_FILENAME,
                        FileMode.Create, FileAccess.Write, storage) )
                    {
                        using (var streamWriter = new StreamWriter(stream))
                        {
                            foreach (var item in searchHistory)
                            {
                                streamWriter.WriteLine(item.ToString());
                            }
                        }
                    }
                }
            }
            catch (IsolatedStorageException)
            {
                // A storage failure is reported as a full disk, with the dialog marshalled to the
                // UI thread so Save can run from a background thread; any other exception is
                // dropped silently.
                FwUtils.RunInUiThread(() => Deferred.Execute(() => CommonDialogHelper.ShowDiskFullErrorDialog(null, null), 0));
            }
            catch (Exception)
            {
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        public static void Read(IList<SearchHistoryItem> history)
        {
            try
            {
                mutex.WaitOne();
                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(SEARCH_HISTORY_FILENAME,
                        FileMode.OpenOrCreate, FileAccess.Read, storage))
                    {
                        using (var streamReader = new StreamReader(stream))
                        {
                            var line = String.Empty;
                            while ((line = streamReader.ReadLine()) != null)
                            {
                                history.Add(new SearchHistoryItem(line));
                            }
                        }
                    }
                }
            }
            catch (IsolatedStorageException)
            {
                CommonDialogHelper.ShowDiskFullErrorDialog(null, null);
                // On failure the whole list is cleared, including entries the caller held before
                // the call, so a partly read file never yields a partial history.
                history.Clear();
            }
            catch (Exception)
            {
                history.Clear();
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        public static void Delete()
        {
            try
            {
                mutex.WaitOne();
                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // There is no catch here, so a failed delete propagates to the caller after
                    // the mutex is released.
                    storage.DeleteFile(SEARCH_HISTORY_FILENAME);
                }
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        public static bool IsEmpty()
        {
            try
            {
                bool isEmpty = false;
                mutex.WaitOne();
                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // isEmpty first holds whether the file exists, then whether it parsed to at
                    // least one item, and the method returns its negation. For example, a two-line
                    // file gives Count 2, isEmpty true and a result of false.
                    isEmpty = storage.FileExists(SEARCH_HISTORY_FILENAME);
                    if (isEmpty)
                    {
                        var searchHistoryItems = new List<SearchHistoryItem>();
                        // Read waits on the mutex this thread already owns, which succeeds
                        // immediately, and Read's own release leaves this method's hold in place.
                        Read(searchHistoryItems);
                        isEmpty = searchHistoryItems.Count > 0;
                    }
                }

                return !isEmpty;
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }
    }
}

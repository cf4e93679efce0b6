namespace Drive.Presenters.CommonActions
{
    using System;
    using System.IO;
    using Microsoft.Phone.Tasks;

    /// <summary>
    /// Provides methods for performing actions related to showing map tasks. 
    /// </summary>
    public class OpenMapTaskAction
    {
        /// <summary>
        /// Creating the task can fail in its static initialisation, which is why the constructor
        /// call is inside the try.
        /// </summary>
        public void OpenMapDownloaderTask()
        {
            try
            {
                var downloader = new MapDownloaderTask();
                downloader.Show();
            }
            catch (TypeInitializationException te)
            {
                // Happens if the OS user hasn't accepted a license term
                if (!(te.InnerException is IOException))
                {
                    // Rethrowing with "throw te" restarts the stack trace at this line; only IO
                    // failures are swallowed.
                    throw te;
                }
            }
        }

        /// <summary>
        /// Same handling as the downloader: an IO failure during type initialisation is ignored,
        /// and the updater simply does not open.
        /// </summary>
        public void OpenMapUpdaterTask()
        {
            try
            {
                var updater = new MapUpdaterTask();
                updater.Show();
            }
            catch (TypeInitializationException te)
            {
                // Happens if the OS user hasn't accepted a license term
                if (!(te.InnerException is IOException))
                {
                    throw te;
                }
            }
        }
    }
}

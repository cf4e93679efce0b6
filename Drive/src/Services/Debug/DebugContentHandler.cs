using System;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Threading;
using Nokia.CALTATO;

namespace Drive.Services.Debug
{
    /// <summary>
    /// Writes engine debug lines to a file in isolated storage. The named mutex serializes appends
    /// across threads.
    /// </summary>
    public class DebugContentHandler : IDebugContentHandler
    {
        private const string NMAA_LOG_FILE = "NmaaLog.txt";
        static Mutex mutex = new Mutex(false, "NmaaLog");

        private Nokia.CALTATO.Debug debug;

        public DebugContentHandler()
        {
            this.debug = new Nokia.CALTATO.Debug();

            // set impl.
            this.debug.SetContentHandler(this);
        }

        // --- Interface IDebugContentHandler ---------------------------

        public void PrintText(DebugLevel level, int componentID, string text)
        {
            // Example output: "[14:03:07] [Info   : 3] text", where the level is padded to 7
            // characters and the component id to 2.
            string output = String.Format("[{0:HH:mm:ss}] [{1,-7}:{2,2}] {3}",
                DateTime.Now, level, componentID, text);

            WriteToFile(output);
        }

        /// <summary>
        /// Appends debug content to a static file.
        /// </summary>
        /// <param name="output"></param>
        private void WriteToFile(string output)
        {
            // WaitOne sits inside try, so if it throws, finally still calls ReleaseMutex on a
            // mutex that this thread does not own.
            try
            {
                System.Diagnostics.Debug.Assert(IsolatedStorageFile.IsEnabled, "IsolatedStorageFile is not enabled!");
                // Try to get hold of the mutex.  Wait until actually obtained.
                mutex.WaitOne();

                using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // Append mode creates the file on the first write and adds to its end
                    // afterwards.
                    using (IsolatedStorageFileStream rawStream = new IsolatedStorageFileStream(NMAA_LOG_FILE, System.IO.FileMode.Append, System.IO.FileAccess.Write, isoFile))
                    {
                        // Save text to file using StreamWriter; then close file
                        using (System.IO.StreamWriter writer = new System.IO.StreamWriter(rawStream))
                        {
                            writer.WriteLine(output);
                        }
                    }
                }
            }
            finally
            {
                // Allow other threads to continue using the resource.
                mutex.ReleaseMutex();
            }


        }
    }
}

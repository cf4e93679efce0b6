/*
 * Keeps a lock-guarded count per page name, and after each change appends a timestamped snapshot
 * of all counts to a text file in the application's isolated storage. The snapshot is also echoed
 * to debug output when a debugger is attached. AddPage and RemovePage call LogPageCount while
 * still holding the lock.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;

namespace Drive.Services.Debug
{
    public static class PageCounterService
    {
        private const string PAGE_COUNTER_LOG_FILE = "PageCounter.txt";
        /// <summary>
        /// Maps page name to its current count and also serves as the lock object; a count that
        /// drops to zero is removed, so every stored count is at least one.
        /// </summary>
        private static Dictionary<string, int> pageDict = new Dictionary<string, int>();

        public static void AddPage(string pageName)
        {
            lock (pageDict)
            {
                if (pageDict.ContainsKey(pageName))
                {
                    pageDict[pageName]++;
                }
                else
                {
                    pageDict[pageName] = 1;
                }

                LogPageCount();
            }
        }

        public static void RemovePage(string pageName)
        {
            lock (pageDict)
            {
                // An unknown name changes nothing and logs nothing, so counts never go negative.
                if (pageDict.ContainsKey(pageName))
                {
                    pageDict[pageName]--;

                    if (pageDict[pageName] == 0)
                    {
                        pageDict.Remove(pageName);
                    }

                    LogPageCount();
                }
            }
        }

        private static void LogPageCount()
        {
            // When the last page is removed the map is empty and no line is written.
            if (pageDict.Count == 0)
            {
                return;
            }

            var builder = new StringBuilder();
            builder.Append("{ ");
            foreach (var item in pageDict)
            {
                builder.Append(item.Key);
                builder.Append(" : ");
                builder.Append(item.Value);
                builder.Append(", ");
            }
            // Drops the comma of the final ", " but keeps its space, so A=1, B=2 gives "{ A : 1, B
            // : 2 }".
            builder.Remove(builder.Length - 2, 1);
            builder.Append("}");

            using (var isoStoreFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (var isoStoreFileStream = new IsolatedStorageFileStream(PAGE_COUNTER_LOG_FILE, FileMode.Append, FileAccess.Write, isoStoreFile))
                {
                    using (var streamWriter = new StreamWriter(isoStoreFileStream))
                    {
                        string builderString = DateTime.Now.ToString("HH:mm:ss") + ": " + builder.ToString();
                        if (Debugger.IsAttached)
                        {
                            System.Diagnostics.Debug.WriteLine(builderString);
                        }

                        streamWriter.WriteLine(builderString);
                    }
                }
            }
        }
    }
}

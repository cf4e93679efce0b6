/*
 * Debug helpers for tracking object lifetimes and event subscriptions. AddObject and RemoveObject
 * keep a per-name live count under a lock, and after each change the full table is appended as one
 * line to a log file in isolated storage. ListEventHandlers uses reflection to find an object's
 * event delegates and their invocation lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.IO;
using System.Reflection;

namespace Drive.Services.Debug
{
    public static class ObjectCounterService
    {
        private const string OBJECT_COUNTER_LOG_FILE = "ObjectCounter.txt";

        /// <summary>
        /// Shared by all callers and also used as the lock object; a name is present only while its
        /// count is above zero.
        /// </summary>
        private static Dictionary<string, int> objectDict = new Dictionary<string, int>();

        public static void AddObject(string objectName)
        {
            lock (objectDict)
            {
                if (objectDict.ContainsKey(objectName))
                {
                    // Names are compared exactly, so names that differ only in case are counted
                    // separately.
                    objectDict[objectName]++;
                }
                else
                {
                    objectDict[objectName] = 1;
                }

                LogObjectCount();
            }
        }

        public static void RemoveObject(string objectName)
        {
            lock (objectDict)
            {
                // Removing an unknown name does nothing and writes no log line.
                if (objectDict.ContainsKey(objectName))
                {
                    objectDict[objectName]--;

                    if (objectDict[objectName] == 0)
                    {
                        // Entries reaching zero are removed, so the table lists only live names.
                        objectDict.Remove(objectName);
                    }

                    LogObjectCount();
                }
            }
        }

        /// <summary>
        /// A debug method to walk through all hooked events objects have.
        /// </summary>
        /// <remarks>
        /// Use it just before destroying the given objects to track event leaks.
        /// </remarks>
        /// <param name="obj">An object instance to dump.</param>
        public static void ListEventHandlers(Object obj)
        {
            if (obj == null)
            {
                return;
            }

            // Skipping one frame makes frame 0 the method that called ListEventHandlers.
            StackTrace st = new StackTrace(1);
            StackFrame sf = st.GetFrame(0);
            string methodName = String.Format("{0}::{1}", sf.GetMethod().DeclaringType.FullName, sf.GetMethod().Name);

            // Walk through the event backing fields and their invocation lists
            foreach (EventInfo ev in obj.GetType().GetEvents())
            {
                if (ev != null)
                {
                    // Looks for a field with the event's name, which is where field-like events
                    // keep their delegate; events without such a field are skipped.
                    FieldInfo field = obj.GetType().GetField(ev.Name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
                    if (field != null)
                    {
                        try
                        {
                            // Any failure while reading the field is caught and ignored, so the
                            // walk continues with the next event.
                            Delegate theDelegate = (Delegate) field.GetValue(obj);
                            if (theDelegate != null)
                            {
                                Delegate[] dlgts = theDelegate.GetInvocationList();

                                foreach (Delegate dlgt in dlgts)
                                {
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        static void LogObjectCount()
        {
            // An empty table writes nothing, so removing the last object leaves no final line in
            // the log.
            if (objectDict.Count == 0)
            {
                return;
            }

            StringBuilder objectCountString = new StringBuilder();

            objectCountString.Append("{ ");
            foreach (KeyValuePair<string, int> kvp in objectDict)
            {
                objectCountString.Append(kvp.Key);
                objectCountString.Append(" : ");
                objectCountString.Append(kvp.Value);
                objectCountString.Append(", ");
            }
            // Removes the last comma but keeps its following space. For {A: 2, B: 1} the text "{ A
            // : 2, B : 1, " becomes "{ A : 2, B : 1 }".
            objectCountString.Remove(objectCountString.Length - 2, 1);
            objectCountString.Append("}");
            
            using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Append mode adds to the log across runs, creating the file if it is missing.
                using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(OBJECT_COUNTER_LOG_FILE, FileMode.Append, FileAccess.Write, isoStore))
                {
                    using (StreamWriter objectCounterWriter = new StreamWriter(stream))
                    {
                        string logString = DateTime.Now.ToString("HH:mm:ss") + ": " + objectCountString.ToString();
                        objectCounterWriter.WriteLine(logString);
                    }
                }
            }
        }
    }
}

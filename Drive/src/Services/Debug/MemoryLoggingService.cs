/*
 * Debug helper that samples application memory on a DispatcherTimer every 60 seconds.
 * StartMemoryLogging attaches one tick handler for each output chosen in OUTPUT_TO. The file
 * handler appends one comma-separated line per tick to MemoryLog.txt in isolated storage, and the
 * console handler formats a summary in megabytes using MB.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Phone.Info;
using System.IO.IsolatedStorage;
using System.IO;

namespace Drive.Services.Debug
{
    public class MemoryLoggingService
    {
        private const string MEMORY_LOG_FILE = "MemoryLog.txt";
        private const double PRINTING_INTERVAL_SECONDS = 60;       // at every 1 minute
        /// <summary>
        /// The output choice is fixed at compile time; ShouldPrintTo tests it against each device.
        /// </summary>
        private const OutputDevice OUTPUT_TO = OutputDevice.File;
        private static DispatcherTimer timer; 

        public static void StartMemoryLogging()
        {
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(PRINTING_INTERVAL_SECONDS);

            if (ShouldPrintTo(OutputDevice.File))
            {
                timer.Tick += (s, e) => PrintToFile();
            }

            if (ShouldPrintTo(OutputDevice.Console))
            {
                timer.Tick += (s, e) => PrintToConsole();
            }

            timer.Start();
        }
        
        private static bool ShouldPrintTo(OutputDevice device)
        {
            // True when every bit of device is set in OUTPUT_TO, so a combined value can enable
            // several outputs.
            return (OUTPUT_TO & device) == device;
        }

        private static void PrintToFile()
        {
            // The store, stream and writer are opened and disposed on each tick, so each line is
            // flushed and the file is closed between samples; FileMode.Append creates the file on
            // first use.
            using (IsolatedStorageFile localStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (var fileStream = new IsolatedStorageFileStream(MEMORY_LOG_FILE, FileMode.Append, FileAccess.Write, localStore))
                {
                    using (StreamWriter writer = new StreamWriter(fileStream))
                    {
                        // Line format: time as HH:mm:ss, then current usage, usage limit and peak
                        // usage from DeviceStatus, then the managed heap from
                        // GC.GetTotalMemory(false) without forcing a collection, all in bytes.
                        string line = 
                         ""+DateTime.Now.ToString("HH:mm:ss") + "," + 
                            DeviceStatus.ApplicationCurrentMemoryUsage + "," +
                            DeviceStatus.ApplicationMemoryUsageLimit + "," +
                            DeviceStatus.ApplicationPeakMemoryUsage + "," +
                            GC.GetTotalMemory(false);
                        writer.WriteLine(line);
                    }
                }
            }
        }

        private static void PrintToConsole()
        {
            var mem = string.Format(
                "***** MEMORY *****{0}" +
                "** APP: {1} MB{0}" +
                "** LIMIT: {2} MB{0}" +
                "** PEAK: {3} MB{0}" +
                "** TOTAL: {4} MB{0}" +
                "******************",
                Environment.NewLine, MB(DeviceStatus.ApplicationCurrentMemoryUsage),
                MB(DeviceStatus.ApplicationMemoryUsageLimit),
                MB(DeviceStatus.ApplicationPeakMemoryUsage),
                MB(GC.GetTotalMemory(false))
                );
        }
        
        /// <summary>
        /// Decimal megabytes by integer division: 150,500,000 bytes gives 150, and anything below
        /// 1,000,000 gives 0.
        /// </summary>
        public static long MB(long bytes)
        {
            return bytes / (1000 * 1000);
        }
    }
}

/*
 * Replays recorded GPS logs into the positioning sensors as simulated fixes, one fix per timer
 * tick. Initialize copies the bundled logs named in a manifest into isolated storage, then resumes
 * playback if the persisted Running flag is set. Play picks either every stored log in name order
 * or the single configured File, opens it through GpsLogFileReader and starts the DispatcherTimer.
 * Each tick feeds one fix; at end of file HandleFileReadToEnd picks the next file or pass, or
 * leaves the timer stopped. Every option, Running included, is read from and written to settings
 * storage on each access, so it persists across restarts.
 */
using static Drive.ApplicationContext;
using Drive.Services.Interfaces;
using Drive.FrameworkExtensions;
using Drive.Utils;
using Nokia.CALTATO;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Threading;

namespace Drive.Services.Debug
{
    public class GpsSimulationService : IGpsSimulationService
    {
        private const string GPS_LOGS_ORIGIN_FOLDER = @"Assets\Debug\GpsLogs\";
        private const string GPS_LOGS_ISO_FOLDER = "gpslogs";
        private const double GPS_POSITION_CHANGE_TIME_MS = 1000.0;

        /// <summary>
        /// Cached listing of stored log names, filled on the first read of AvailableLogs.
        /// </summary>
        private string[] availableLogs;
        /// <summary>
        /// Index into AvailableLogs for the file now playing when PlayAll is on.
        /// </summary>
        private int currentLogIndex;
        /// <summary>
        /// Completed passes in the current session, compared with IterationCount when Loop is off.
        /// </summary>
        private int currentRunNumber;

        private readonly ISettingsStorageService settingsDB;
        private readonly ISensorsAccess sensors;

        private readonly GpsLogFileReader fileReader;
        private readonly DispatcherTimer timer;

        /// <summary>
        /// Cap de simulació de velocitat x N [1, 10]
        /// </summary>
        public int SpeedUp
        {
            get { return settingsDB.GetValueOrDefault("debug.gpsSimulator.speedUp", 1); }
            set
            {
                // Clamps to 1..10 before storing, so 15 is saved as 10 and 0 as 1.
                value = Math.Max(Math.Min(value, 10), 1);
                settingsDB.AddOrUpdateValue("debug.gpsSimulator.speedUp", value);
            }
        }

        public string File
        {
            get { return settingsDB.GetValueOrDefault("debug.gpsSimulator.file", ""); }
            set { settingsDB.AddOrUpdateValue("debug.gpsSimulator.file", value); }
        }

        public bool Loop
        {
            get { return settingsDB.GetValueOrDefault("debug.gpsSimulator.loop", false); }
            set { settingsDB.AddOrUpdateValue("debug.gpsSimulator.loop", value); }
        }

        public int IterationCount
        {
            get { return settingsDB.GetValueOrDefault("debug.gpsSimulator.iterationCount", 1); }
            set { settingsDB.AddOrUpdateValue("debug.gpsSimulator.iterationCount", value); }
        }

        public bool Running
        {
            get { return settingsDB.GetValueOrDefault("debug.gpsSimulator.running", false); }
            private set { settingsDB.AddOrUpdateValue("debug.gpsSimulator.running", value); }
        }

        public bool PlayAll
        {
            get { return settingsDB.GetValueOrDefault("debug.gpsSimulator.playAll", true); }
            set { settingsDB.AddOrUpdateValue("debug.gpsSimulator.playAll", value); }
        }

        public string[] AvailableLogs
        {
            get
            {
                // The listing is taken once and cached, so logs copied later do not appear.
                if (availableLogs == null)
                {
                    IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication();
                    // Returns bare file names without the folder, which is why OpenFile combines
                    // them with GPS_LOGS_ISO_FOLDER.
                    availableLogs = iso.GetFileNames(GPS_LOGS_ISO_FOLDER + "\\*");
                    // Default string sort, which sets the order PlayAll plays logs in.
                    Array.Sort(availableLogs);
                }
                return availableLogs;
            }
        }

        public GpsSimulationService()
        {
          settingsDB = ApplicationContext.Services.Storage;
          
          fileReader = new GpsLogFileReader();
          sensors = ApplicationService.NmaaRuntime.Sensors;

          timer = new DispatcherTimer();
          // SpeedUp is read only here: SpeedUp 4 gives 1000 / 4 = 250 ms, and a later SpeedUp
          // change does not touch this timer.
          timer.Interval = TimeSpan.FromMilliseconds(GPS_POSITION_CHANGE_TIME_MS / SpeedUp);
          timer.Tick += OnFakePositionChangedTimerTick;
        }

        public void Initialize()
        {
            // Copy files to isolated storage
            CopyGpsLogFiles();

            // Running was persisted by an earlier Play and not cleared by Stop, so that session is
            // started again from the beginning.
            if (Running)
                Play();
        }

        public void Play()
        {
            String fileName = null;

            bool bAvailableLogs = AvailableLogs.Length > 0;
            bool bFile = !String.IsNullOrEmpty(File);

            // PlayAll takes precedence when logs exist; with PlayAll on and no logs, nothing plays
            // even if File is set.
            bool playFromAvailableLogs = PlayAll && bAvailableLogs;
            bool playFile = !PlayAll && bFile;

            currentRunNumber = 0;

            if (playFromAvailableLogs)
            {
                currentLogIndex = 0;
                fileName = AvailableLogs[currentLogIndex];
            }
            else if (playFile)
            {
                fileName = File;
            }

            // If neither source applies, Running and the sensors are left unchanged.
            if (!String.IsNullOrEmpty(fileName))
            {
                Running = true;

                // Switches the sensors to simulated positioning before the first fix is fed.
                sensors.PositioningSimulation = true;

                OpenFile(fileName);
                StartFilePolling();
            }
        }

        public void Stop()
        {
            // Clearing the persisted flag stops Initialize from resuming playback on the next
            // start.
            Running = false;

            sensors.PositioningSimulation = false;

            CleanupFilePolling();
            CloseCurrentFile();
        }

        private void CopyGpsLogFiles()
        {
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!storage.DirectoryExists(GPS_LOGS_ISO_FOLDER))
                {
                    storage.CreateDirectory(GPS_LOGS_ISO_FOLDER);
                }
            }

            // Copy files
            var uri = new Uri(GPS_LOGS_ORIGIN_FOLDER + "logs.txt", UriKind.RelativeOrAbsolute);
            var fileInfo = Application.GetResourceStream(uri);
            using (var reader = new StreamReader(fileInfo.Stream))
            {
                string file;
                // The manifest lists one log name per line; reading stops at the first empty line
                // or end of stream.
                while (!String.IsNullOrEmpty(file = reader.ReadLine()))
                {
                    // Copy file to Isolated storage ALWAYS (per a testing dona igual)
                    FwUtils.CopyFileToIsolatedStorage(GPS_LOGS_ORIGIN_FOLDER + file, GPS_LOGS_ISO_FOLDER, false);
                }
            }
        }

        private void OpenFile(string fileName)
        {
            string filePath = Path.Combine(GPS_LOGS_ISO_FOLDER, fileName);
            fileReader.Open(filePath);
        }

        private void CloseCurrentFile()
        {
            fileReader.Close();
        }

        private void StartFilePolling()
        {
            timer.Start();
        }

        private void CleanupFilePolling()
        {
            timer.Stop();
        }

        private void OnFakePositionChangedTimerTick(object sender, EventArgs e)
        {
            // Stopping first means the next interval is counted from after this fix is delivered,
            // and at end of log the timer stays stopped.
            timer.Stop();

            var fixInfo = fileReader.GetNextPosition();
            IGeoCoordinates geoCoordinates = fixInfo.Position;

            if (geoCoordinates != null)
            {
                // Convert to milliseconds
                long timestamp = fixInfo.TimeStamp.ToUnixTimestamp() * 1000;
                GeoHelper.ChinaShiftBack(sensors, geoCoordinates);

                sensors.FeedSimulatedPositionEx(geoCoordinates, timestamp);

                timer.Start();
            }
            else
            {
                // A null Position is the reader's end-of-file signal.
                HandleFileReadToEnd();
            }
        }

        private void HandleFileReadToEnd()
        {
            CleanupFilePolling();
            CloseCurrentFile();

            // Advanced even when a single File is replayed, where the index is not read.
            currentLogIndex++;
            String fileName = null;

            if (!PlayAll)
            {
                // With IterationCount 3 and Loop off the file plays three times; after the third
                // end currentRunNumber is 3 and playback stops. IterationCount 0 or 1 plays it
                // once.
                currentRunNumber++;

                // If reachs count, stop
                if (!Loop && currentRunNumber >= IterationCount)
                    return;

                fileName = File;
            }
            else
            {
                // Moves to the next log within the current pass.
                if (currentLogIndex < AvailableLogs.Length)
                {
                    fileName = AvailableLogs[currentLogIndex];
                }
                else
                {
                    currentRunNumber++;
                    // With two logs and IterationCount 2, the counter reaches 1 after the first
                    // pass and playback restarts at index 0; after the second pass it reaches 2
                    // and nothing more is opened.
                    if (Loop || (currentRunNumber < IterationCount))
                    {
                        currentLogIndex = 0;
                        fileName = AvailableLogs[currentLogIndex];
                    }
                }
            }

            // With no next file the timer stays stopped and the reader closed, but Running keeps
            // its stored value; only Stop clears it.
            if (!String.IsNullOrWhiteSpace(fileName))
            {
                OpenFile(fileName);
                StartFilePolling();
            }
        }
    }
}

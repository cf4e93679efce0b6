/*
 * Replays $GPRMC records from an application resource file as a moving position, paced by a
 * DispatcherTimer. Start reads the first two positions and schedules an immediate tick. Each tick
 * promotes the read-ahead position to current, feeds it to the NmaaLocationSource when its
 * simulation flag is set and raises PropertyChanged for Position. It then reads one more record
 * and restarts the timer with the gap between the last two timestamps. The nested reader turns
 * each matching line into a GeoPosition and rewinds at the end of the file, so playback loops.
 */
using System;
using System.ComponentModel;
using System.Device.Location;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Threading;

namespace CydeNo.OneWorld
{
    internal class NmaaGpsSimulator : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Stopped and restarted inside every tick, so each tick schedules exactly one following
        /// tick with a freshly computed Interval.
        /// </summary>
        private readonly DispatcherTimer timer;
        private readonly NmaaLocationSource sensors;
        private readonly NmeaFileReader fileReader;
        /// <summary>
        /// Timestamp of the position shown before the current one; used only to compute the next
        /// wait.
        /// </summary>
        private DateTimeOffset lastUpdate;
        private GeoPosition<GeoCoordinate> currentPos;
        /// <summary>
        /// One record ahead of what Position returns.
        /// </summary>
        private GeoPosition<GeoCoordinate> nextPos;

        #endregion

        #region constructor

        internal NmaaGpsSimulator(string filename, NmaaLocationSource sensorsAccess)
        {
            // Opens the resource stream immediately, so a missing resource makes construction fail
            // rather than Start.
            this.fileReader = new NmeaFileReader(filename);
            this.sensors = sensorsAccess;
            this.timer = new DispatcherTimer();
            this.timer.Tick += OnTimerTick;
        }

        #endregion

        #region ILocationSource preparation

        public event PropertyChangedEventHandler PropertyChanged;

        public GeoPosition<GeoCoordinate> Position
        {
            // Before the first tick this is the first record read by Start, and no PropertyChanged
            // is raised for it.
            get { return this.currentPos; }
        }

        public void Start()
        {
            // Calling Start again keeps reading from the reader's current place in the file; it
            // does not rewind.
            this.currentPos = this.fileReader.GetNextPos();
            this.nextPos = this.fileReader.GetNextPos();
            // A zero interval makes the first tick run as soon as the dispatcher reaches it, so
            // the second record becomes current almost at once.
            this.timer.Interval = TimeSpan.FromMilliseconds(0);
            this.timer.Start();
        }

        /// <summary>
        /// The prompt flag is not used; the call behaves exactly like Start().
        /// </summary>
        public void Start(bool suppressPermissionPrompt)
        {
            this.Start();
        }

        public void Stop()
        {
            this.timer.Stop();
        }

        /// <summary>
        /// Returns true at once without using the timeout; a file with no usable record throws
        /// IOException from Start instead of returning false.
        /// </summary>
        public bool TryStart(bool suppressPermissionPrompt, TimeSpan timeout)
        {
            this.Start();
            return true;
        }

        protected void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        #region nmea file - time slicing

        private void OnTimerTick(object sender, EventArgs e)
        {
            this.timer.Stop();

            // update the current position
            this.lastUpdate = this.currentPos.Timestamp;
            this.currentPos = this.nextPos;

            var currLoc = new GeoCoordinate(this.currentPos.Location.Latitude, this.currentPos.Location.Longitude)
            {
                Altitude = this.currentPos.Location.Altitude,
                Course = this.currentPos.Location.Course,
                HorizontalAccuracy = this.currentPos.Location.HorizontalAccuracy,
                VerticalAccuracy = this.currentPos.Location.VerticalAccuracy,
                Speed = this.currentPos.Location.Speed
            };

            // inform the NmaaLocationSensors manager about the new position
            if (sensors.SensorsPositioningSimulation)
            {
                sensors.SensorsFeedSimulatedPosition(currLoc);
            }

            OnPropertyChanged("Position");

            // At the end of the file the reader rewinds, so the first record follows the last one.
            this.nextPos = this.fileReader.GetNextPos();

            // get the delay until the next update
            var delta = this.currentPos.Timestamp - this.lastUpdate;
            // Happens for instance after the reader wraps to the start of the file, since the
            // first record's time is earlier than the last one's; the tick then runs at once.
            if (delta < TimeSpan.FromSeconds(0))
            {
                // the time stamp of the next position is in the past
                // - no delay
                delta = TimeSpan.FromSeconds(0);
            }

            this.timer.Interval = delta;
            this.timer.Start();
        }

        /// <summary>
        /// Keeps the raw Stream next to the StreamReader so GetNextPos can seek it back to the
        /// start.
        /// </summary>
        private class NmeaFileReader
        {
            private readonly StreamReader nmeafileStreamReader;
            private readonly Stream nmeafileStream;

            internal NmeaFileReader(string filename)
            {
                this.nmeafileStream = Application.GetResourceStream(new Uri(filename, UriKind.Relative)).Stream;
                this.nmeafileStreamReader = new StreamReader(this.nmeafileStream);
            }

            /// <summary>
            /// Lines that are not $GPRMC, and those with an empty time or date (recorded before a
            /// fix), are skipped. A matching line needs at least ten
            /// comma-separated fields: field 9 is ddMMyy and field 1 is HHmmss with optional
            /// fractional seconds. For example, "123519.50" gives 12:35:19 plus 0.5 s.
            /// </summary>
            internal GeoPosition<GeoCoordinate> GetNextPos(bool retry = false)
            {
                string datastring;
                var invariantCulture = CultureInfo.InvariantCulture;

                // Each call resumes where the previous one stopped, so records come back in file
                // order, one per call.
                while ((datastring = this.nmeafileStreamReader.ReadLine()) != null)
                {
                    var dataElements = datastring.Split(',');

                    // Compare returns 0 only for $GPRMC in any letter case; every other sentence
                    // type falls out of the switch and the loop reads on.
                    switch (string.Compare(dataElements[0], "$GPRMC", StringComparison.OrdinalIgnoreCase))
                    {
                        case 0:
                            {
                                // The parameterless constructor gives culture-independent formats,
                                // so parsing does not depend on the device's culture.
                                var dtFormat = new DateTimeFormatInfo();
                                if (string.IsNullOrEmpty(dataElements[1]) || string.IsNullOrEmpty(dataElements[9]))
                                {
                                    continue;
                                }

                                var timeElements = dataElements[1].Split('.');

                                // The date field is placed first so the string reads day, month,
                                // year, hour, minute, second to match the format; the result has
                                // DateTimeKind.Unspecified.
                                var timestamp = DateTime.ParseExact(dataElements[9] + timeElements[0], "ddMMyyHHmmss", dtFormat);
                                if (timeElements.Length > 1)
                                {
                                    var microsec = double.Parse("0." + timeElements[1], invariantCulture);                                              
                                    timestamp = timestamp.AddSeconds(microsec);
                                }

                                double? latitude = null;
                                // Latitude arrives as ddmm.mmmm, and fields of three characters or
                                // fewer leave it null. For 4807.038: floor(48.07038) = 48, the
                                // remainder is 7.038 minutes, and 48 + 7.038/60 ≈ 48.1173 degrees.
                                if (dataElements[3].Length > 3)
                                {
                                    double dummy;
                                    // If parsing fails, dummy stays 0 and the latitude becomes 0
                                    // rather than null.
                                    double.TryParse(dataElements[3], NumberStyles.AllowDecimalPoint | NumberStyles.Float, invariantCulture, out dummy);                               
                                    latitude = (int)Math.Floor(dummy / 100);                                
                                    dummy -= latitude.Value * 100;                                
                                    latitude += dummy / 60;
                                }

                                // Any hemisphere other than N, including an empty field, makes the
                                // latitude negative.
                                if (string.Compare(dataElements[4], "N", StringComparison.OrdinalIgnoreCase) != 0 && latitude.HasValue)
                                {                                
                                    latitude *= -1;
                                }

                                double? longitude = null;
                                // Longitude uses dddmm.mmmm; for 01131.000, 11 degrees plus 31/60
                                // gives about 11.5167.
                                if (dataElements[5].Length > 3)
                                {
                                    double dummy;
                                    double.TryParse(dataElements[5], NumberStyles.AllowDecimalPoint | NumberStyles.Float, invariantCulture, out dummy);                               
                                    longitude = (int)Math.Floor(dummy / 100);                                
                                    dummy -= longitude.Value * 100;                                
                                    longitude += dummy / 60;
                                }

                                // Any value other than E, including an empty field, makes the
                                // longitude negative.
                                if (string.Compare(dataElements[6], "E", StringComparison.OrdinalIgnoreCase) != 0 && longitude.HasValue)
                                {                                
                                    longitude *= -1;
                                }

                                GeoCoordinate loc;
                                if (latitude.HasValue && longitude.HasValue)
                                {
                                    double speed;
                                    // An unparsable speed or course stays 0; 10 knots becomes
                                    // 5.14444 m/s.
                                    double.TryParse(dataElements[7], NumberStyles.AllowDecimalPoint | NumberStyles.Float, invariantCulture, out speed);
                                    speed *= 0.514444; // knots to m/s

                                    double course;
                                    double.TryParse(dataElements[8], NumberStyles.AllowDecimalPoint | NumberStyles.Float, invariantCulture, out course);

                                    // HorizontalAccuracy is 10 for every record, while altitude
                                    // and vertical accuracy are left unset.
                                    loc = new GeoCoordinate(latitude.Value, longitude.Value)
                                    {
                                        Speed = speed,
                                        Course = course,
                                        HorizontalAccuracy = 10
                                    };
                                }
                                else
                                {
                                    // A record with a time but no usable position is still
                                    // returned, as an unknown location with a real timestamp, so
                                    // it still paces the timer.
                                    loc = GeoCoordinate.Unknown;
                                }

                                // The DateTime converts implicitly to DateTimeOffset, and its
                                // Unspecified kind is treated as local time.
                                return new GeoPosition<GeoCoordinate>(timestamp, loc);
                            }
                    }
                }

                // retry is false on every call from outside, so reaching the end after the last
                // record also rewinds, which makes playback loop.
                if (!retry)
                {
                    // give it a second chance:
                    // -> if we reach EOF the first time then it is possible that the file just
                    //    contains valid nmea data after a couple of lines which are no nmea data
                    //    and we will move to the start of the file
                    // -> if we reach EOF the second time something is wrong with the file and we
                    //    will proceed with the exception handling
                    this.nmeafileStream.Seek(0, SeekOrigin.Begin);
                    // StreamReader reads ahead into a buffer; without discarding it, the reader
                    // would keep returning text from before the seek.
                    this.nmeafileStreamReader.DiscardBufferedData();
                    return GetNextPos(true);
                }

                // Reached only when a full pass from the start finds no usable $GPRMC line.
                throw new IOException("Unknown file format");
            }
        }

        #endregion
    }
}

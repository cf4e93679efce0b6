/*
 * Reads NMEA text logs from isolated storage one $GPRMC sentence at a time. Each sentence becomes
 * a GpsFixInfo with a UTC time, decimal-degree coordinates, speed in m/s and a course. Open must
 * be called before GetNextPosition; it replaces any reader already open, and Close releases it.
 * GetNextPosition drives the per-field helpers, which index the comma-split sentence by RMC field
 * position. They parse numbers with the invariant culture so '.' is the decimal separator on any
 * device locale.
 */
using Nokia.CALTATO;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;

namespace Drive.Services.Debug
{
    public class GpsLogFileReader
    {
        /// <summary>
        /// Null until Open succeeds and again after Close; GetNextPosition reads from it without a
        /// null check.
        /// </summary>
        private StreamReader reader;
        private CultureInfo culture;

        public GpsLogFileReader ()
        {
            culture = CultureInfo.InvariantCulture;
        }

        public void Open(string fileName)
        {
            // Closing first lets Open be called repeatedly without leaving the previous stream
            // open.
            Close();
            var storage = IsolatedStorageFile.GetUserStoreForApplication();
            // FileMode.Open throws if the file is absent, and reader then stays null from the
            // Close above.
            var s = storage.OpenFile(fileName, FileMode.Open, FileAccess.Read);
            reader = new StreamReader(s);
        }

        public void Close()
        {
            if (reader != null)
                reader.Close();
            reader = null;
        }

        /// <summary>
        /// Reads lines until the next $GPRMC sentence with a course in 0..360 and returns it; all
        /// other sentences, sentences with an empty time or date and out-of-range fixes are
        /// skipped. At end of file the returned fix has
        /// a null Position, which callers treat as end of log.
        /// </summary>
        public GpsFixInfo GetNextPosition()
        {
            string sLine = null;
            string[] fields;
            GeoCoordinates geocoordinates = null;
            GpsFixInfo fixInfo = new GpsFixInfo();
            var timeToConsume = false;

            // Ignore complete "1 second fix" in case that an reading eigther gps or
            // plaback of a logfile is going wrong.
            while (!timeToConsume && (sLine = reader.ReadLine()) != null)
            {
                // An empty line splits to a single empty field and is skipped by the check below.
                fields = sLine.Split(new char[] { ',' });

                if (string.Compare(fields[0], "$GPRMC", StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    //extract date time
                    DateTimeFormatInfo dti = new DateTimeFormatInfo();
                    // Field 1 is the UTC time and field 9 the date; without both no timestamp can
                    // be built, so the sentence is skipped.
                    if (string.IsNullOrEmpty(fields[1]) || string.IsNullOrEmpty(fields[9]))
                        continue;
                    string[] time = fields[1].Split(new char[] { '.' });
                    fixInfo.TimeStamp = ExtractTimeStamp(fields, dti, time);

                    //extract latitude and longitude
                    double latitude = ExtractLatitude(fields);
                    double longitude = ExtractLongitude(fields);

                    //speed
                    double speed = ExtractSpeed(fields);

                    //course
                    double course = ExtractCourse(fields);

                    //validate course
                    if (course >= 0 && course <= 360)
                    {
                        // Build coordinates
                        geocoordinates = new GeoCoordinates(latitude, longitude);
                        geocoordinates.Speed = speed;
                        geocoordinates.Course = course;

                        // Set realistic values
                        geocoordinates.HorizontalAccuracy = 1;
                        geocoordinates.VerticalAccuracy = 1;

                        fixInfo.Position = geocoordinates;

                        // Ends the loop after one accepted fix; a course outside 0..360 leaves the
                        // loop reading the next line.
                        timeToConsume = true;
                    }
                }
            }

            return fixInfo;
        }

        private double ExtractCourse(string[] fields)
        {
            double course = 0.0;
            // On a failed or empty field TryParse yields 0, which passes the 0..360 check in
            // GetNextPosition.
            double.TryParse(fields[8], NumberStyles.Float, culture, out course);
            return course;
        }

        private double ExtractSpeed(string[] fields)
        {
            double speed = 0.0;
            double.TryParse(fields[7], NumberStyles.Float, culture, out speed);
            // RMC speed is in knots, so 10 knots becomes 5.14444 m/s.
            speed *= 0.514444; // convert to m/s
            return speed;
        }

        private double ExtractLongitude(string[] fields)
        {
            double lon = 0.0;
            // Values of three characters or fewer leave longitude at 0. The field is dddmm.mmmm,
            // so '00210.5000' gives 2 degrees plus 10.5/60, which is 2.175.
            if (fields[5].Length > 3)
            {
                double raw;
                double.TryParse(fields[5], NumberStyles.Float, culture, out raw);
                lon = (int)Math.Floor(raw / 100);
                raw -= lon * 100;
                lon += raw / 60;
            }

            // Anything other than 'E', including an empty hemisphere field, makes the value
            // negative.
            if (string.Compare(fields[6], "E", StringComparison.CurrentCultureIgnoreCase) != 0)
                lon *= -1;
            return lon;
        }

        private double ExtractLatitude(string[] fields)
        {
            double lat = 0.0;
            // Same degrees-and-minutes conversion for latitude: '4124.8963' gives 41 + 24.8963/60,
            // about 41.41494.
            if (fields[3].Length > 3)
            {
                double raw;
                double.TryParse(fields[3], NumberStyles.Float, culture, out raw);
                lat = (int)Math.Floor(raw / 100);
                raw -= lat * 100;
                lat += raw / 60;
            }

            // Any hemisphere other than 'N' yields a negative latitude.
            if (string.Compare(fields[4], "N", StringComparison.CurrentCultureIgnoreCase) != 0)
                lat *= -1;
            return lat;
        }

        private DateTime ExtractTimeStamp(string[] fields, DateTimeFormatInfo dti, string[] time)
        {
            // Joins the ddmmyy date with the whole-second hhmmss part. ParseExact throws
            // FormatException if the text does not fit the pattern, and that propagates out of
            // GetNextPosition.
            DateTime timestamp = DateTime.ParseExact(fields[9] + time[0], "ddMMyyHHmmss", dti);

            if (time.Length > 1)
            {
                // The part after the dot is re-read as a fraction of a second, so time '123519.25'
                // adds 0.25 s.
                double ms = Double.Parse("0." + time[1], culture);
                timestamp = timestamp.AddSeconds(ms);
            }

            // Marked UTC because RMC times are UTC.
            timestamp = DateTime.SpecifyKind(timestamp, DateTimeKind.Utc);
            return timestamp;
        }
    }
}

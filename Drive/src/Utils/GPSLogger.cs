/*
 * Appends NMEA 0183 style sentences for a GeoCoordinate to an isolated-storage file named after
 * the given source. Each call writes four lines: GLL, GGA, a fixed GSA and RMC. LogLocation
 * serializes writers with a named mutex. GetNMEARecord formats position, UTC time, speed and
 * course, and GetChecksum appends each built sentence's hex checksum.
 */
using System;
using System.Device.Location;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text;
using System.Threading;

namespace Drive.Utils
{
    public class GPSLogger
    {
        private static Mutex mutex = new Mutex(false, "GPS log mutex");

        public static void LogLocation(GeoCoordinate location, String source)
        {
            try
            {
                // The mutex is taken before opening the file and released in finally, so
                // concurrent calls cannot interleave lines.
                mutex.WaitOne();

                using (var applicationStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // Append mode creates "<source>.nme" on first use and adds to its end
                    // afterwards.
                    using (var isoStream = new IsolatedStorageFileStream(source + ".nme", FileMode.Append, FileAccess.Write, applicationStore))
                    {
                        using (var sw = new StreamWriter(isoStream))
                        {
                            sw.WriteLine(GetNMEARecord(location));
                        }
                    }
                }
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        private static string GetNMEARecord(GeoCoordinate location)
        {
            // Latitude

            double latDegrees = Math.Floor(Math.Abs(location.Latitude));
            // Decimal degrees become ddmm.mmm: 52.5 gives 52 * 100 + 0.5 * 60 = 5230.000. The sign
            // goes into the hemisphere letter instead.
            double ms = latDegrees * 100 + (Math.Abs(location.Latitude) - latDegrees) * 60;
            string latitude = ms.ToString("0000.000", CultureInfo.InvariantCulture);
            // Only strictly positive values get N, so latitude 0 is written as S. Longitude
            // follows the same rule with E and W.
            if (location.Latitude > 0)
            {
                latitude +=",N,";
            }
            else
            {
                latitude += ",S,";
            }

            // Longitude
            
            double longDegrees = Math.Floor(Math.Abs(location.Longitude));
            double ms2 = longDegrees * 100 + (Math.Abs(location.Longitude) - longDegrees) * 60;
            string longitude = ms2.ToString("0000.000", CultureInfo.InvariantCulture);
            if (location.Longitude > 0)
            {
                longitude += ",E,";
            }
            else
            {
                longitude += ",W,";
            }
            
            // Construct NMEA record

            string timeNow = DateTime.UtcNow.ToString("HHmmss.fff");

            StringBuilder sb1 = new StringBuilder();
            sb1.Append("$GPGLL,");
            sb1.Append(latitude);
            sb1.Append(longitude);
            sb1.Append(timeNow);
            // The asterisk goes in before GetChecksum runs, because the checksum loop stops at the
            // first asterisk.
            sb1.Append(",A,,*");
            sb1.Append(GetChecksum(sb1.ToString()));

            StringBuilder sb2 = new StringBuilder();
            sb2.Append("$GPGGA,");
            sb2.Append(timeNow);
            sb2.Append(",");
            sb2.Append(latitude);
            sb2.Append(longitude);
            sb2.Append("1,08,1.0,0.0,M,0.0,M,,*");
            sb2.Append(GetChecksum(sb2.ToString()));

            // Written unchanged on every call, with its checksum already included.
            string sb3 = "$GPGSA,A,3,25,20,23,24,16,13,11,1,4,,,,1.763,0.931,1.497*33";
 
            StringBuilder sb4 = new StringBuilder();
            sb4.Append("$GPRMC,");
            sb4.Append(timeNow);
            sb4.Append(",A,");
            sb4.Append(latitude);
            sb4.Append(longitude);

            double speed = location.Speed;
            if (double.IsNaN(speed))
            {
                speed = 0.0;
            }
            // Speed in metres per second divided by 0.514444 gives knots, so 10 m/s is written
            // 019.4. A NaN speed or course is written as zero.
            sb4.Append((speed / 0.514444).ToString("000.0", CultureInfo.InvariantCulture));
            sb4.Append(",");

            double course = location.Course;
            if (double.IsNaN(course))
            {
                course = 0.0;
            }
            sb4.Append(course.ToString("000.0", CultureInfo.InvariantCulture));
            sb4.Append(",");
            sb4.Append(DateTime.UtcNow.ToString("ddMMyy"));
            sb4.Append(",0.0,E,*");
            sb4.Append(GetChecksum(sb4.ToString()));

            return sb1 + Environment.NewLine + sb2 + Environment.NewLine + sb3 + Environment.NewLine + sb4;
        }

        /// <summary>
        /// XORs every character between the dollar sign and the first asterisk and formats the
        /// result as two uppercase hex digits. For example, "$AB*" gives 0x41 ^ 0x42 = 0x03,
        /// written "03".
        /// </summary>
        private static string GetChecksum(string sentence)
        {
            // Get the value of the first byte (after the $)

            int checksum = Convert.ToByte(sentence[sentence.IndexOf('$') + 1]);

            // XOR the bytes between the $ and the *

            for (int ii = sentence.IndexOf('$') + 2; ii < sentence.IndexOf('*'); ii++)
            {
                checksum ^= Convert.ToByte(sentence[ii]);
            }

            return checksum.ToString("X2");
        }
    }
}

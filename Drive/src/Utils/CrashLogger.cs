/*
 * Builds plain-text crash reports and keeps them in isolated storage as errorlog.txt, the file its
 * methods share. LogError turns an unhandled-exception event into a block of device, memory, page
 * and exception lines. LogErrorToFile appends that block to the file. The ComposeCrashReport
 * overloads put text into an e-mail compose task; the parameterless one reads the whole file as
 * the body, shows the task and then deletes the file. Five of its methods carry
 * Conditional("DEBUG"), so calls to them are compiled out of builds that lack that symbol.
 */
using Drive.Model;
using Microsoft.Phone.Info;
using Microsoft.Phone.Tasks;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;

namespace Drive.Utils
{
    public class CrashLogger
    {
        /// <summary>
        /// Relative to the root of the application's isolated store; the writer, both readers and
        /// the delete step all use this same name.
        /// </summary>
        private const string ERROR_LOG_FILE_PATH = "errorlog.txt";

        /// <summary>
        /// Read only by ReadMyRouteCriticalLog; the backslash places the file inside a MyRoute
        /// folder of the same store.
        /// </summary>
        private const string MYROUTE_CRASH_LOG_FILE_PATH = "MyRoute\\critical.log";

        /// <summary>
        /// User-facing prompt about a crash recorded earlier, offering to open an e-mail that shows
        /// the report.
        /// </summary>
        private const string PREVIOUS_CRASH_DETECTED_ERROR_MESSAGE = @"A previous crash has been detected. To be able to fix it we have created an error report that you can send to us. We will treat this report confidentially. If you click [OK] an E-Mail will be created and you will be able to see what data this report contains.";

        /// <summary>
        /// Variant of the prompt for a crash reported right away rather than found afterwards.
        /// </summary>
        private const string SEND_CRASH_ERROR_MESSAGE = @"Application has crashed. To be able to fix it we have created an error report that you can send to us. We will treat this report confidentially. If you click [OK] an E-Mail will be created and you will be able to see what data this report contains.";

        private const string ERROR_CAPTION = "Please tell us about the problem.";

        /// <summary>
        /// Calls are compiled in only where DEBUG is defined. Opens the store, makes sure the log
        /// exists, then appends one LogError block, so repeated crashes pile up in order, each
        /// closed by a "------" line.
        /// </summary>
        [Conditional("DEBUG")]
        public static void LogErrorToFile(ApplicationUnhandledExceptionEventArgs e)
        {
            const string errorFileLogPath = ERROR_LOG_FILE_PATH;

            using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // The stream returned by CreateFile is closed at once, so the file is not still
                // open when it is reopened below for appending.
                if (!isolatedStorage.FileExists(errorFileLogPath))
                {
                    IsolatedStorageFileStream stream = isolatedStorage.CreateFile(errorFileLogPath);
                    stream.Close();
                }
                // Append keeps earlier reports and writes after them; nothing here limits the
                // file's size.
                using (IsolatedStorageFileStream reportFileStream = new IsolatedStorageFileStream(errorFileLogPath, FileMode.Append, isolatedStorage))
                {
                    using (var writer = new StreamWriter(reportFileStream))
                    {
                        String contentReport = LogError(e);
                        writer.Write(contentReport);
                    }
                }
            }
        }

        /// <summary>
        /// Always returns false, so any caller branching on it takes the no-report path.
        /// </summary>
        public static bool HasUnsentCrashReportFile()
        {
			return false;
        }

        /// <summary>
        /// Returns at once; being Conditional, calls to it are also dropped from non-DEBUG builds.
        /// </summary>
        [Conditional("DEBUG")]
        public static void PromptCrashReport()
        {
			return;
        }

        /// <summary>
        /// Sets the subject, recipient and the given body, then shows the system compose task so
        /// the user sees the mail before sending it.
        /// </summary>
        [Conditional("DEBUG")]
        private static void ComposeCrashReport(string body)
        {
            EmailComposeTask emailComposeTask = new EmailComposeTask
            {
                Subject = "Drive -=CrashLog=-",
                To = "crashreports@feedback.example",
                Body = body
            };
            emailComposeTask.Show();
        }

        [Conditional("DEBUG")]
        private static void ComposeCrashReportFromFile()
        {
            // A missing or unreadable critical log yields null, which becomes an empty string, so
            // the label is still written with nothing after it.
            var myCommuteCriticalLogData = ReadMyRouteCriticalLog() ?? string.Empty;

            using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // FileMode.Open requires errorlog.txt to exist; unlike the critical-log read there
                // is no existence check or catch here, so a missing file throws.
                using (IsolatedStorageFileStream reportFileStream = new IsolatedStorageFileStream(ERROR_LOG_FILE_PATH, FileMode.Open, isolatedStorage))
                {
                    using (StreamReader streamReader = new StreamReader(reportFileStream))
                    {
                        // Body layout: the whole error log, a newline, the critical-log label, a
                        // newline, then the critical log text.
                        string messageBody = streamReader.ReadToEnd() + Environment.NewLine + "MyCommute critical log: " + Environment.NewLine + myCommuteCriticalLogData;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the critical log's full text, or null when the file does not exist or any
        /// exception occurs while opening or reading it, because the catch swallows everything.
        /// </summary>
        private static string ReadMyRouteCriticalLog()
        {
            string result = null;
            try
            {
                using (var isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (isolatedStorage.FileExists(MYROUTE_CRASH_LOG_FILE_PATH))
                    {
                        using (var reportFileStream = new IsolatedStorageFileStream(MYROUTE_CRASH_LOG_FILE_PATH, FileMode.Open, FileAccess.Read, isolatedStorage))
                        {
                            using (StreamReader streamReader = new StreamReader(reportFileStream))
                            {
                                result = streamReader.ReadToEnd();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Removes errorlog.txt from the store; it is called after the file's text has been copied
        /// into a compose task.
        /// </summary>
        private static void DeleteCrashReportFile()
        {
            using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                isolatedStorage.DeleteFile(ERROR_LOG_FILE_PATH);
            }
        }

        /// <summary>
        /// Integer division truncates twice: 3,000,000 bytes gives 2,929 after the first division
        /// and 2 after the second, so any value under 1 MB shows as 0.
        /// </summary>
        private static long ConvertToMegabytes(long byteValue)
        {
            return byteValue / 1024 / 1024;
        }

        /// <summary>
        /// Builds one report of nineteen values, each on its own line in placeholder order,
        /// followed by a "------" line. Device and memory values come from DeviceStatus and the
        /// page from ApplicationModel. The exception part gives the type name, message and stack
        /// trace, then the inner exception and Data through string concatenation.
        /// </summary>
        private static string LogError(ApplicationUnhandledExceptionEventArgs e)
        {
            var errorMessage = string.Format(
                "{0}\n{1}\n{2}\n{3}\n{4}\n{5}\n{6}\n{7}\n{8}\n{9}\n{10}\n{11}\n{12}\n{13}\n{14}\n{15}\n{16}\n{17}\n{18}\n------\n",
                "Date                      : " + DateTime.Now,
                "Application name          : " + Drive.FrameworkExtensions.AppResources.Get<string>("AppInternalName"),
                "Application Version       : " + global::Drive.Services.ApplicationService.GetCurrentVersionNumber(),
                "DeviceManufacturer        : " + DeviceStatus.DeviceManufacturer,
                "DeviceName                : " + DeviceStatus.DeviceName,
                "DeviceHardwareVersion     : " + DeviceStatus.DeviceHardwareVersion,
                "DeviceFirmwareVersion     : " + DeviceStatus.DeviceFirmwareVersion,
                "PowerSource               : " + DeviceStatus.PowerSource,
                "DeviceTotalMemory     (MB): " + ConvertToMegabytes(DeviceStatus.DeviceTotalMemory),
                "AppCurrentMemoryUsage (MB): " + ConvertToMegabytes(DeviceStatus.ApplicationCurrentMemoryUsage),
                "AppMemoryUsageLimit   (MB): " + ConvertToMegabytes(DeviceStatus.ApplicationMemoryUsageLimit),
                "AppPeakMemoryUsage    (MB): " + ConvertToMegabytes(DeviceStatus.ApplicationPeakMemoryUsage),
                "CurrentPageUri            : " + ApplicationModel.Instance.CurrentPageUri,
                "----------------------------",
                e.ExceptionObject.GetType().FullName + ": ",
                e.ExceptionObject.Message,
                e.ExceptionObject.StackTrace,
                "InnerException: " + e.ExceptionObject.InnerException,
                "Data: " + e.ExceptionObject.Data);

            return errorMessage;
        }

        /// <summary>
        /// Reads the full log into Body, shows the compose task, and only then deletes the file.
        /// The text is already copied, so the delete does not empty the mail. Like
        /// ComposeCrashReportFromFile, it throws if the log is missing.
        /// </summary>
        [Conditional("DEBUG")]
        private static void ComposeCrashReport()
        {
            var emailComposeTask = new EmailComposeTask
            {
                Subject = "Drive -=CrashLog=-",
                To = "crashreports@feedback.example"
            };

            using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (var reportFileStream = new IsolatedStorageFileStream(ERROR_LOG_FILE_PATH, FileMode.Open, isolatedStorage))
                {
                    using (StreamReader streamReader = new StreamReader(reportFileStream))
                    {
                        emailComposeTask.Body = streamReader.ReadToEnd();
                    }
                }
            }

            emailComposeTask.Show();

            DeleteCrashReportFile();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Drive.Common.Utils;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;

namespace Drive.FrameworkExtensions
{
    /// <summary>
    /// Small helpers over the phone framework: UI thread, orientation, images, page state and
    /// package files.
    /// </summary>
    public static class FwUtils
    {
        /// <summary>
        /// Runs the action now when on the UI thread, else queues it there.
        /// </summary>
        public static void RunInUiThread(Action action)
        {
            var dispatcher = Deployment.Current.Dispatcher;
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// Runs the action on the UI thread.
        /// </summary>
        public static void Execute(this Action action)
        {
            RunInUiThread(action);
        }

        public static bool IsLandscape(this PageOrientation orientation)
        {
            return (orientation & PageOrientation.Landscape) == PageOrientation.Landscape;
        }

        /// <summary>
        /// True when the UI language is written right to left.
        /// </summary>
        public static bool IsRightToLeft()
        {
            return CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft;
        }

        /// <summary>
        /// Opens the link in the browser.
        /// </summary>
        public static void OpenExternalLink(Uri uri)
        {
            new WebBrowserTask { Uri = uri }.Show();
        }

        /// <summary>
        /// An image from the app package; paths without a folder are under Assets/Images.
        /// </summary>
        public static BitmapImage GetBitmapImage(this string path)
        {
            if (!path.StartsWith("/") && !path.StartsWith("Assets/"))
                path = "/Assets/Images/" + path;
            return new BitmapImage(new Uri(path, UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// The raw bytes of a file in the app package.
        /// </summary>
        public static byte[] ReadImageData(string path)
        {
            var info = Application.GetResourceStream(new Uri(path.TrimStart('/'), UriKind.Relative));
            using (var stream = info.Stream)
            using (var buffer = new MemoryStream())
            {
                stream.CopyTo(buffer);
                return buffer.ToArray();
            }
        }

        /// <summary>
        /// Copies a package file into an isolated storage folder; an existing copy is kept unless
        /// <paramref name="overwrite"/>.
        /// </summary>
        public static void CopyFileToIsolatedStorage(string source, string targetDirectory, bool overwrite)
        {
            string target = targetDirectory + "\\" + Path.GetFileName(source.Replace('\\', '/'));
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!overwrite && storage.FileExists(target))
                    return;
                var info = Application.GetResourceStream(new Uri(source.Replace('\\', '/'), UriKind.Relative));
                using (var input = info.Stream)
                using (var output = storage.OpenFile(target, FileMode.Create, FileAccess.Write))
                {
                    input.CopyTo(output);
                }
            }
        }

        /// <summary>
        /// Puts the dark theme's colours back into the app resources.
        /// </summary>
        public static void AddDarkTheme()
        {
            ThemeManager.ToDarkTheme();
        }

        /// <summary>
        /// Same colour, or both null.
        /// </summary>
        public static bool AreEquals(this SolidColorBrush first, SolidColorBrush second)
        {
            if (first == null || second == null)
                return first == second;
            return first.Color == second.Color;
        }

        /// <summary>
        /// The first element of type T below <paramref name="parent"/>, depth first.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var found = child as T ?? FindVisualChild<T>(child);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Turns the &lt;br&gt; tags of a resource string into line breaks.
        /// </summary>
        public static string ReplaceBreakTags(this string text)
        {
            return Regex.Replace(text, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase);
        }

        public static T LoadValueFrom<T>(this IDictionary<string, object> state, string key, T defaultValue = default(T))
        {
            object value;
            return state.TryGetValue(key, out value) && value is T ? (T)value : defaultValue;
        }

        public static void SaveValueTo<T>(this IDictionary<string, object> state, string key, T value)
        {
            state[key] = value;
        }

        /// <summary>
        /// Seconds since 1970-01-01 UTC.
        /// </summary>
        public static uint ToUnixTimestamp(this DateTime time)
        {
            return (uint)(time.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }
    }
}

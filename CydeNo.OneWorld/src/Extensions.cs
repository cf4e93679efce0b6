using System;
using System.Collections.ObjectModel;
using System.Device.Location;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Nokia.CALTATO;
using ThreadPool = System.Threading.ThreadPool;

namespace CydeNo.OneWorld
{
    internal static class Extensions
    {        
        private const string FlickThresholdKey = "CydeNo.OneWorld.FlickThreshold";
        private static double flickThreshold = 500;

        /// <summary>
        /// The flick threshold can only be raised by an app resource, never lowered below 500; a
        /// smaller configured value is ignored.
        /// </summary>
        static Extensions()
        {
            // update current app resources with flick threshold values.
            Action action = () =>
            {
                double val = 0;
                if (Application.Current.Resources.TryGetValue(FlickThresholdKey, ref val))
                {
                    if (val > flickThreshold)
                    {
                        flickThreshold = val;
                    }
                }
            };
            // Resources are read on the UI thread; off it the read is queued, so early flick
            // checks may still use 500.
            if (Deployment.Current.Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                Deployment.Current.Dispatcher.BeginInvoke(action);
            }
        }
        /// <summary>
        /// Converts a size given for WXGA screens to WVGA.
        /// </summary>
        public static Size WxgaToWvga(this Size size)
        {
            return ScreenHelper.WxgaToWvga(size);
        }

        /// <summary>
        /// Decodes PNG or BMP bytes to bitmap bytes and gives the bitmap's size; see MediaManipulationHelper.ToBitmapBytes.
        /// </summary>
        public static byte[] ToBitmapBytes(this byte[] bytes, out int width, out int height)
        {
            width = 0;
            height = 0;
            return MediaManipulationHelper.ToBitmapBytes(bytes, ref width, ref height);
        }

        /// <summary>
        /// Invoke action if the event is a flick gesture.
        /// Enough velocity in either <c>X</c> or <c>Y</c> to be defined as a flick gesture will invoke the action.
        /// </summary>
        /// <param name="e"></param>
        /// <param name="sender"></param>
        /// <param name="action"></param>
        /// <returns>True if a flick gesture is identified and the action invoked.</returns>
        public static bool CheckAndHandleFlick(this ManipulationCompletedEventArgs e, object sender, Action<object, ManipulationCompletedEventArgs> action)
        {
            // A gesture counts as a flick when either axis speed exceeds the threshold; exactly
            // the threshold is not enough.
            if (e == null || e.FinalVelocities == null || ((Math.Abs(e.FinalVelocities.LinearVelocity.Y) <= flickThreshold) && (Math.Abs(e.FinalVelocities.LinearVelocity.X) <= flickThreshold)))
            {
                return false;
            }

            if (action != null)
            {
                action(sender, e);
            }

            return true;
        }

        /// <summary>
        /// Check if the event was a horizontal swipe.
        /// Enough velocity in X and sufficiently higher in X direction in relation to Y to be defined as a horizontal swipe/flick gesture.
        /// </summary>
        /// <param name="e"></param>        
        /// <returns>True if a horizontal swipe found</returns>
        public static bool IsHorizontalFlick(this ManipulationCompletedEventArgs e)
        {
            // Requires an inertial manipulation, unlike IsVerticalFlick. X must exceed the
            // threshold and Y must be below it or below X, e.g. X 800, Y 700 passes.
            if (e.IsInertial && Math.Abs(e.FinalVelocities.LinearVelocity.X) > flickThreshold && (Math.Abs(e.FinalVelocities.LinearVelocity.Y) < flickThreshold || Math.Abs(e.FinalVelocities.LinearVelocity.Y) < Math.Abs(e.FinalVelocities.LinearVelocity.X)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Check if the event was a vertical swipe.
        /// Enough velocity in Y and sufficiently higher in Y direction in relation to X to be defined as a vertical swipe/flick gesture.
        /// </summary>
        /// <param name="e"></param>        
        /// <returns>True if a vertical swipe found</returns>
        public static bool IsVerticalFlick(this ManipulationCompletedEventArgs e)
        {
            // No IsInertial check here. Y must exceed the threshold and X must be below it or
            // below Y.
            if (Math.Abs(e.FinalVelocities.LinearVelocity.Y) > flickThreshold && (Math.Abs(e.FinalVelocities.LinearVelocity.X) < flickThreshold || Math.Abs(e.FinalVelocities.LinearVelocity.X) < Math.Abs(e.FinalVelocities.LinearVelocity.Y)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Check if the event was a swipe along the given orientation.
        /// Enough velocity along the given axis for a swipe/flick gesture along the given orientation.
        /// </summary>
        /// <param name="e"></param>        
        /// <param name="orienation">Orientation</param>
        /// <returns>True if a swipe along the given orientation found</returns>
        public static bool IsFlickedAlongOrientation(this ManipulationCompletedEventArgs e, Orientation orienation)
        {
            var velocity = orienation == Orientation.Vertical
                                 ? e.FinalVelocities.LinearVelocity.Y
                                 : e.FinalVelocities.LinearVelocity.X;
            return Math.Abs(velocity) > flickThreshold;
        }

        /// <summary>
        /// Helper method to get value from <seealso cref="ResourceDictionary"/>
		/// </summary>
        /// <typeparam name="TResource">Type</typeparam>
        /// <param name="input">ResourceDictionary</param>
        /// <param name="key">Key to look for</param>
        /// <param name="defaultValue">Default value in case key was not found</param>
        /// <returns>TResource</returns>
        public static TResource GetResource<TResource>(this ResourceDictionary input, string key, TResource defaultValue)
        {
            if (input.Contains(key))
            {
                // Throws InvalidCastException when the stored value is not a TResource; the
                // default is used only when the key is absent.
                return (TResource)input[key];
            }
            return defaultValue;
        }

        /// <summary>
        /// Converts <seealso cref="IGeoCoordinates"/> to <seealso cref="GeoCoordinate"/>
        /// </summary>
        /// <param name="geoCoordinate">IGeoCoordinates</param>
        /// <returns>GeoCoordinate</returns>
        public static GeoCoordinate ToDeviceGeoCoordinate(this IGeoCoordinates geoCoordinate)
        {
            // Null or unknown input yields a new, unknown GeoCoordinate rather than null.
            if ((geoCoordinate == null) || geoCoordinate.IsUnknown)
            {
                return new GeoCoordinate();
            }

            return new GeoCoordinate
                {
                    Altitude = MapMathHelper.Cut(geoCoordinate.Altitude, double.MinValue, double.MaxValue),
                    Course = geoCoordinate.Course,
                    HorizontalAccuracy = geoCoordinate.HorizontalAccuracy,
                    Latitude = geoCoordinate.Latitude,
                    Longitude = geoCoordinate.Longitude,
                    Speed = geoCoordinate.Speed,
                    VerticalAccuracy = geoCoordinate.VerticalAccuracy,
                };
        }

        /// <summary>
        /// Converts a Microsoft GeoCoordinate to NMAA GeoCoordinate.
        /// </summary>
        /// <param name="geoCoordinate"></param>
        /// <returns></returns>
        public static IGeoCoordinates ToNmaaGeoCoordinate(this GeoCoordinate geoCoordinate)
        {
            // Unlike the reverse conversion, null or unknown input yields null here.
            if (geoCoordinate == null || geoCoordinate.IsUnknown)
            {
                return null;
            }

            var nmaaGeoCoordinate = new GeoCoordinates(geoCoordinate.Latitude, geoCoordinate.Longitude);
            nmaaGeoCoordinate.Altitude = geoCoordinate.Altitude;
            nmaaGeoCoordinate.Course = geoCoordinate.Course;
            nmaaGeoCoordinate.HorizontalAccuracy = geoCoordinate.HorizontalAccuracy;
            nmaaGeoCoordinate.IsUnknown = geoCoordinate.IsUnknown;
            nmaaGeoCoordinate.Speed = geoCoordinate.Speed;
            nmaaGeoCoordinate.VerticalAccuracy = geoCoordinate.VerticalAccuracy;
            return nmaaGeoCoordinate;
        }

        /// <summary>
        /// Navigates to <seealso cref="Uri"/>
        /// </summary>
        /// <param name="app">Application</param>
        /// <param name="uri">Uri</param>
        public static void Navigate(this Application app, Uri uri)
        {
            var frame = app.RootVisual as PhoneApplicationFrame;
            if (frame != null)
            {
                // Navigation failures are swallowed, so a caller cannot tell whether navigation
                // happened.
                try
                {
                    frame.Navigate(uri);
                }
                catch (Exception)
                { }
            }
        }

        /// <summary>
        /// Navigates back.
        /// </summary>
        /// <param name="app">Application</param>
        /// <returns>True if navigated; False on any exception</returns>
        public static bool GoBack(this Application app)
        {
            try
            {
                var frame = app.RootVisual as PhoneApplicationFrame;
                if (frame != null)
                {
                    // Any pending navigation is stopped before going back.
                    frame.StopLoading();
                    // Back is taken only when there is an entry on the back stack; otherwise false
                    // is returned.
                    if (frame.CanGoBack && frame.BackStack.Any())
                    {
                        frame.GoBack();
                        return true;
                    }
                }
            }
            catch (Exception)
            { }
            return false;
        }

        /// <summary>
        /// Stop propagating tap/double tap/hold gestures to parent UI element.
        /// </summary>
        /// <param name="input"></param>
        public static void StopGesturesBubbling(this UIElement input)
        {
            if (input == null)
            {
                return;
            }

            input.DoubleTap += StopDoubleTapBubbling;
            input.Hold += StopLongPressBubbling;
            input.Tap += StopTapBubbling;
            input.ManipulationStarted += OnManipulationStarted;
            input.ManipulationDelta += OnManipulationDelta;
            input.ManipulationCompleted += OnManipulationCompleted;
        }

        /// <summary>
        /// Execute the action on UI thread.
        /// Invoke the action if the call is already made on UI thread; Otherwise dispatch the action asynchronously.
        /// </summary>
        /// <param name="dispatcher">Dispatcher</param>
        /// <param name="a">Action to execute on UI</param>
        public static void EnsureSync(this Dispatcher dispatcher, Action a)
        {
            if (dispatcher.CheckAccess())
            {
                a();
            }
            else
            {
                dispatcher.BeginInvoke(a);
            }
        }

        /// <summary>
        /// Execute the delegate call synchronously on UI thread and result value back.
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="dispatcher">Dispatcher</param>
        /// <param name="a">Function to execute</param>
        /// <returns>Function return value</returns>
        public static T Invoke<T>(this Dispatcher dispatcher, Func<T> a)
        {
            // On the UI thread the function runs inline; blocking there on the dispatcher queue
            // would never finish.
            if (dispatcher.CheckAccess())
            {
                return a();
            }

            var threadCallTcs = new TaskCompletionSource<T>();

            // Exceptions thrown by the function are captured and rethrown on the calling thread.
            dispatcher.BeginInvoke(() =>
            {
                try
                {
                    var threadResult = a();
                    threadCallTcs.SetResult(threadResult);
                }
                catch (Exception ex)
                {
                    threadCallTcs.SetException(ex);
                }
            });

            // Blocks the calling thread until the UI thread has run the function.
            return threadCallTcs.Task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Ensure that the call back on UI thread.
        /// Invoke the action inline if the call is already made on UI thread; Otherwise dispatch the action asynchronously.
        /// </summary>
        /// <param name="dispatcher">Dispatcher</param>
        /// <param name="a">Action to execute on UI</param>
        public static void EnsureAsync(this Dispatcher dispatcher, Action a)
        {
            // Contrary to the summary, on the UI thread the action is moved to the thread pool,
            // and off it the action runs inline on the calling thread.
            if (dispatcher.CheckAccess())
            {
                ThreadPool.QueueUserWorkItem(
                    (work) =>
                    {
                        a();
                    });
            }
            else
            {
                a();
            }
        }

        /// <summary>
        /// Call's the Action after the given time interval.
        /// </summary>
        /// <param name="timer">DispatcherTimer</param>
        /// <param name="after">time</param>
        /// <param name="action">Action to invoke</param>
        public static void ExecuteAfter(this DispatcherTimer timer, TimeSpan after, Action action)
        {
            timer.Interval = after;
            // Each call adds a Tick handler that removes itself when it runs, so an action runs
            // only once.
            EventHandler handler = null;
            handler = (sender, args) =>
            {
                timer.Stop();
                timer.Tick -= handler;
                action();
            };
            timer.Tick += handler;
            timer.Start();
        }

        /// <summary>
        /// Call's the Action after the given time interval.
        /// </summary>
        /// <param name="delay">time</param>
        /// <param name="action">Action to invoke</param>
        public static void ExecuteAfter(TimeSpan delay, Action action)
        {
            Timer timer = null;
            // The timer is assigned before Change starts it, so the callback can always see and
            // dispose it.
            timer = new Timer(state =>
            {
                if (timer != null)
                {
                    timer.Change(Timeout.Infinite, Timeout.Infinite);
                    timer.Dispose();
                }

                action();
            });

            // The delay is truncated to whole milliseconds; negative values other than -1 make
            // Change throw.
            var msDelay = (int)delay.TotalMilliseconds;
            timer.Change(msDelay, Timeout.Infinite);
        }

        /// <summary>
        /// Stop propagating tap/double tap/hold gestures to parent UI element.
        /// </summary>
        /// <param name="input"></param>
        public static void StopGesturesBubblingForPins(this UIElement input)
        {
            if (input != null)
            {
                input.DoubleTap += StopDoubleTapBubbling;
                input.Hold += StopLongPressBubbling;
                input.Tap += StopTapBubbling;
                input.ManipulationStarted += OnManipulationStarted;
                input.ManipulationDelta += OnManipulationDelta;
                input.ManipulationCompleted += OnManipulationCompleted;
            }
        }

        /// <summary>
        /// Clear event subscription added by <see cref="StopGesturesBubbling"/>
        /// </summary>
        /// <param name="input"></param>
        public static void ClearStopGesturesBubbling(this UIElement input)
        {
            // Removing handlers that were never added is harmless; null input throws, unlike
            // StopGesturesBubbling.
            input.DoubleTap -= StopDoubleTapBubbling;
            input.Hold -= StopLongPressBubbling;
            input.Tap -= StopTapBubbling;
            input.ManipulationStarted -= OnManipulationStarted;
            input.ManipulationDelta -= OnManipulationDelta;
            input.ManipulationCompleted -= OnManipulationCompleted;
        }

        /// <summary>
        /// Helper method to add timeout to a <see cref="Task"/>
        /// </summary>
        /// <param name="task">Task</param>
        /// <param name="timeout">Timeout</param>
        /// <returns>Result of the <see cref="Task"/></returns>
        public static async Task WithTimeout(this Task task, TimeSpan timeout)
        {
            var cts = new CancellationTokenSource();
            var delayTask = Task.Delay(timeout, cts.Token);

            // The timeout only stops the wait; the task itself is neither cancelled nor observed
            // here.
            await Task.WhenAny(task, delayTask);

            // On timeout nothing is thrown, so the caller continues as if the task had finished.
            if (task.IsCompleted)
            {
                // Task completed            
                cts.Cancel(); // cancel the delay
            }
        }

        /// <summary>
        /// Helper method to add timeout to a <see cref="Task{T}"/>
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="task">Task</param>
        /// <param name="timeout">Timeout</param>
        /// <returns>Result of the <see cref="Task{T}"/></returns>
        public static async Task<T> WithTimeout<T>(this Task<T> task, TimeSpan timeout)
        {
            // After a timeout a TimeoutException is thrown instead of waiting for the task.
            await ((Task)task).WithTimeout(timeout);
            if (!task.IsCompleted)
            {
                throw new TimeoutException();
            }
            return await task;
        }

        /// <summary>
        /// Remove all elements of a <see cref="ObservableCollection{TCollection}"/>
        /// </summary>
        /// <typeparam name="TCollection">Collection Type</typeparam>
        /// <param name="input"><see cref="ObservableCollection{TCollection}"/></param>
        public static void RemoveAll<TCollection>(this ObservableCollection<TCollection> input)
        {
            // Removes from the end so no remaining item shifts, and each removal raises its own
            // change notification.
            while (input.Count > 0)
            {
                input.RemoveAt(input.Count - 1);
            }
        }

        /// <summary>
        /// Safe Start check is a timer was already enabled before starting it.
        /// A duplicate Start will cause Tick timer event to be fired more frequently.
        /// </summary>
        /// <param name="timer">Timer</param>
        public static void SafeStart(this DispatcherTimer timer)
        {
            if (!timer.IsEnabled)
            {
                timer.Start();
            }
        }

        /// <summary>
        /// Safe stop, check if the timer was already stop before-hand
        /// </summary>
        /// <param name="timer">Timer</param>
        public static void SafeStop(this DispatcherTimer timer)
        {
            if (timer.IsEnabled)
            {
                timer.Stop();
            }
        }

        /// <summary>
        /// Checks if <see cref="IGeoCoordinates"/> is valid.
        /// </summary>
        /// <param name="coord"><see cref="IGeoCoordinates"/></param>
        /// <returns>Returns true if valid; False otherwise.</returns>
        public static bool IsValid(this IGeoCoordinates coord)
        {
            // Null and unknown coordinates are invalid; the bounds are inclusive, so 90 and 180
            // are accepted.
            return coord != null &&
                   !coord.IsUnknown &&
                    Math.Abs(coord.Latitude) <= 90 &&
                    Math.Abs(coord.Longitude) <= 180;
        }

        /// <summary>
        /// This method creates a copy of the given geocoordinate without the copying any references to original object.
        /// </summary>
        /// <param name="coordinate"><see cref="GeoCoordinate"/></param>
        /// <returns>Cloned Geocoordinate.</returns>
        public static GeoCoordinate Clone(this GeoCoordinate coordinate)
        {
            // IsUnknown is not set explicitly; it follows from the copied latitude and longitude.
            return new GeoCoordinate()
            {
                Latitude = coordinate.Latitude,
                Longitude = coordinate.Longitude,
                Course = coordinate.Course,
                Altitude = coordinate.Altitude,
                HorizontalAccuracy = coordinate.HorizontalAccuracy,
                VerticalAccuracy = coordinate.VerticalAccuracy,
                Speed = coordinate.Speed
            };
        }

        /// <summary>
        /// Calculates distance between two points.
        /// </summary>
        /// <param name="pointA">Point A.</param>
        /// <param name="pointB">Point B.</param>
        /// <returns></returns>
        public static double Distance(this Point pointA, Point pointB)
        {
            var dx = pointA.X - pointB.X;
            var dy = pointA.Y - pointB.Y;

            return Math.Sqrt(dx*dx + dy*dy);
        }

        /// <summary>
        /// Checks if the size is not empty and both dimensions fit into an unsigned 32 bit range.
        /// </summary>
        /// <param name="size">Size</param>
        /// <returns>Returns true if valid; False otherwise.</returns>
        public static bool IsValid(this Windows.Foundation.Size size)
        {
            // Zero sizes pass; negatives and values at or above 4294967295 fail.
            return !size.IsEmpty &&
                   size.Width >= 0 && size.Width < uint.MaxValue &&
                   (size.Height >= 0 && size.Height < uint.MaxValue);
        }

        /// <summary>
        /// Checks if both coordinates of the point fit into an unsigned 32 bit range.
        /// </summary>
        /// <param name="point">Point</param>
        /// <returns>Returns true if valid; False otherwise.</returns>
        public static bool IsValid(this Windows.Foundation.Point point)
        {
            return point.X >= 0 && point.X < uint.MaxValue &&
                   (point.Y >= 0 && point.Y < uint.MaxValue);
        }

        private static void OnManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            e.Handled = true;
        }

        private static void OnManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            e.Handled = true;
        }

        private static void OnManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            e.Handled = true;
        }

        private static void StopDoubleTapBubbling(object sender, System.Windows.Input.GestureEventArgs e)
        {
            e.Handled = true;
        }

        private static void StopTapBubbling(object sender, System.Windows.Input.GestureEventArgs e)
        {
            e.Handled = true;
        }

        private static void StopLongPressBubbling(object sender, System.Windows.Input.GestureEventArgs e)
        {
            e.Handled = true;
        }
    }
}

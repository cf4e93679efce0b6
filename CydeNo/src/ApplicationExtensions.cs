using Microsoft.Phone.Controls;
using CydeNo.UIComponents.InfoBubble.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Device.Location;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Navigation;
using CydeNo.Services;
using System.Globalization;
using CydeNo.Services.Entities.Place;
using CydeNo.OneWorld;
using CydeNo.Services.Entities;
using CydeNo.Services.Dto.Ads;
using System.Threading.Tasks;
using GestureEventArgs = System.Windows.Input.GestureEventArgs;
using PlaceInfoBubbleData = CydeNo.UIComponents.InfoBubble.Data.PlaceInfoBubbleData;

namespace CydeNo
{
    /// <summary>
    /// Provides extensions methods for Application type.
    /// </summary>
    public static class ApplicationExtensions
    {
        /// <summary>
        /// Returns Application's RootFrame as PhoneApplicationFrame.
        /// </summary>
        /// <param name="app">The application.</param>
        /// <returns>Application's RootFrame as PhoneApplicationFrame.</returns>
        public static PhoneApplicationFrame GetRootFrame(this Application app)
        {
            return app.RootVisual as PhoneApplicationFrame;
        }

        /// <summary>
        /// Returns the current page of the RootFrame of the application.
        /// </summary>
        /// <param name="app"></param>
        /// <returns></returns>
        public static PhoneApplicationPage GetCurrentPage(this Application app)
        {
            PhoneApplicationFrame rootFrame = app.GetRootFrame();
            return rootFrame == null ? null : rootFrame.Content as PhoneApplicationPage;
        }

        /// <summary>
        /// Removes current page after navigation is done.
        /// </summary>
        /// <param name="app">The app.</param>
        public static void RemoveCurrentPageAfterNavigation(this Application app)
        {
            PhoneApplicationFrame frame = app.GetRootFrame();
            if (frame != null)
            {
                NavigatedEventHandler onnavigated = null;
                // The handler unsubscribes itself before removing the back entry so it runs for
                // exactly one navigation; it must be declared null first so the lambda can refer
                // to itself.
                onnavigated = (object s, NavigationEventArgs a) =>
                {
                    frame.Navigated -= onnavigated;
                    // Runs after the new page is shown, so the entry removed is the page that was
                    // current when this was called, now at the top of the back stack.
                    frame.RemoveBackEntry();
                };
                frame.Navigated += onnavigated;
            }
        }

        /// <summary>
        /// Navigates to the specified URI.
        /// </summary>
        /// <param name="app">The application.</param>
        /// <param name="uri">The URI.</param>
        public static void Navigate(this Application app, Uri uri)
        {
            PhoneApplicationFrame frame = app.RootVisual as PhoneApplicationFrame;
            if (null == frame)
            {
                return;
            }

            try
            {
                frame.Navigate(uri);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets the main as Root page for the app by removing all previous pages from back stack.
        /// </summary>
        /// <param name="app"></param>
        public static void SetMainAsRoot(this Application app)
        {
            PhoneApplicationFrame rootFrame = ApplicationExtensions.GetRootFrame(Application.Current);
            if (rootFrame == null)
            {
                return;
            }
            // we have it at the top of the back stack already 
            if (Navigation.Mapper.NokiaUriMapper.StartupUriHandled && rootFrame.BackStack.Any())
            {
                // Only the top entry is checked: Main counts as root only when it is directly
                // below the current page and the startup URI has already been handled.
                string origString = rootFrame.BackStack.First() == null ? string.Empty : rootFrame.BackStack.First().Source.OriginalString;
                if (origString.StartsWith("/Main") || origString.StartsWith("/CydeNo;component/UIProcess/Main.xaml"))
                {
                    return;
                }
            }
            // cleanup back stack 
            if (rootFrame.BackStack.Any())
            {
                // Passing false removes every entry, including any Main entry, so the Main page
                // shown next is the only page left in the back stack.
                app.ClearBackStack(false);
            }
            // check if on main 
            if (app.GetCurrentPage() is UIProcess.Main)
            {
                // The current page is already Main and the back stack has been cleared, so no
                // navigation is needed; the flag is still set so later calls recognise Main as
                // root.
                Navigation.Mapper.NokiaUriMapper.StartupUriHandled = true;
                return;
            }
            // The message is made current and stored before navigating, so the new Main page can
            // read it when it loads.
            Navigation.DefaultMapNavigationMessage navMsg = new Navigation.DefaultMapNavigationMessage(false)
            {
                InfoBubbleData = null
            };
            Navigation.NavigationMessage.Current = navMsg;
            Storage.SetState(navMsg);
            // Subscribed before Navigate so that the page being left is dropped from the back
            // stack and Back from Main leaves the app.
            Application.Current.RemoveCurrentPageAfterNavigation();
            rootFrame.Navigate(CydeNo.Navigation.Mapper.MapUriMapper.Uri);
            // Set after Navigate is called; the navigation itself completes asynchronously.
            Navigation.Mapper.NokiaUriMapper.StartupUriHandled = true;
        }

        /// <summary>
        /// Removes all Entries in the Backstack of Application besides Main.xaml page
        /// </summary>
        /// <param name="app"></param>
        /// <param name="keepMain">if false, Main Page will removed and be intantiated again</param>
        public static void ClearBackStack(this Application app, bool keepMain = true)
        {
            PhoneApplicationFrame rootFrame = ApplicationExtensions.GetRootFrame(Application.Current);
            if (rootFrame != null)
            {
                while (rootFrame.BackStack.Any())
                {
                    // Entries are always taken from the top of the stack, so each pass inspects
                    // the entry that the previous RemoveBackEntry exposed.
                    string origString = rootFrame.BackStack.First() == null ? string.Empty : rootFrame.BackStack.First().Source.OriginalString;

                    // With keepMain false every entry is removed and the loop ends only when the
                    // stack is empty.
                    if (!keepMain)
                    {
                        rootFrame.RemoveBackEntry();
                        continue;
                    }

                    // Stops at the first Main entry from the top, leaving it and everything below
                    // it; before StartupUriHandled is set, Main entries are removed like any other
                    // page.
                    if ((origString.StartsWith("/Main") || origString.StartsWith("/CydeNo;component/UIProcess/Main.xaml")) &&
                        Navigation.Mapper.NokiaUriMapper.StartupUriHandled)
                    {
                        break;
                    }
                    rootFrame.RemoveBackEntry();
                }
            }
        }
        /// <summary>
        /// Goes back one step in the history of the application.
        /// </summary>
        /// <param name="app">The app.</param>
        /// <returns> true if it went back, false if not </returns>
        public static bool GoBack(this Application app, bool setMainAsRoot = false)
        {
            try
            {
                bool nav = false;
                PhoneApplicationFrame frame = app.RootVisual as PhoneApplicationFrame;
                // BackStack.Any is checked in addition to CanGoBack, so an empty journal never
                // triggers GoBack.
                if (frame != null && frame.CanGoBack && frame.BackStack.Any())
                {
                    // Any pending navigation is stopped first so GoBack is not rejected while
                    // another navigation is in progress.
                    frame.StopLoading();
                    frame.GoBack();
                    nav = true;
                }
                // Without setMainAsRoot the result only reflects whether GoBack was started.
                if (!setMainAsRoot)
                    return nav;

                App nokiaApp = app as App;
                if (nokiaApp != null)
                {
                    // Runs right after GoBack was started, while the frame is still on the page
                    // being left, so SetMainAsRoot sees that page as current.
                    ApplicationExtensions.SetMainAsRoot(nokiaApp);
                    nav = true;
                }
                // Any exception from navigation is swallowed and reported as false.
                return nav;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Determines whether a page is in the back stack (navigated to that page at least once).
        /// </summary>
        /// <param name="app">The app.</param>
        /// <param name="pageUri">The page URI.</param>
        /// <returns>
        ///   <c>true</c> if back stack contains the specified page URI; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsPageInBackStack(this Application app,
                                            string pageUri)
        {
            PhoneApplicationFrame frame = ApplicationExtensions.GetRootFrame(Application.Current);
            if (frame != null)
            {
                IEnumerable<JournalEntry> backStack = frame.BackStack;
                if (backStack != null)
                {
                    // Compares the original string exactly, so a URI with a query string or a
                    // different path form does not match.
                    return backStack.Any(p => p != null && p.Source != null && p.Source.OriginalString == pageUri);
                }
                return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sets the specified key.
        /// </summary>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public static void SetKey(this IDictionary<String, Object> dictionary, string key, object value)
        {
            if (dictionary.ContainsKey(key))
            {
                dictionary[key] = value;
            }
            else
            {
                dictionary.Add(key, value);
            }
        }

        /// <summary>
        /// Removes the entry for the specified key in the dictionary.
        /// </summary>
        /// <param name="dictionary"></param>
        /// <param name="key"></param>
        public static void ClearKey(this IDictionary<String, Object> dictionary, string key)
        {
            if (dictionary.ContainsKey(key))
            {
                dictionary.Remove(key);
            }
        }            

        /// <summary>
        /// Formats the input string with the given values using the invariant culture. Returns an empty string for null or empty input.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static string Template(this string input, params object[] values)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }
            // Invariant culture keeps numbers such as coordinates formatted with a dot, for
            // example 52.5, whatever the phone's region.
            return string.Format(CultureInfo.InvariantCulture, input, values);
        }

        /// <summary>
        /// tell the input element to stop Gesture Events to Bubble to its predecessors (OnManipulationStart and OnManipulationDelta are handled too).
        /// </summary>
        /// <param name="input"></param>
        public static void StopGesturesBubbling(this UIElement input)
        {
            // Handlers are added on every call; calling this twice on one element subscribes
            // twice, and ClearStopGesturesBubbling removes one subscription per call.
            if (input != null)
            {
                input.DoubleTap += new EventHandler<GestureEventArgs>(StopDoubleTapBubbling);
                input.Hold += new EventHandler<GestureEventArgs>(StopLongPressBubbling);
                input.Tap += new EventHandler<GestureEventArgs>(StopTapBubbling);

                input.ManipulationStarted += new EventHandler<ManipulationStartedEventArgs>(OnManipulationStarted);
                input.ManipulationDelta += new EventHandler<ManipulationDeltaEventArgs>(OnManipulationDelta);
                input.ManipulationCompleted += new EventHandler<ManipulationCompletedEventArgs>(OnManipulationCompleted);
            }
        }


        /// <summary>
        /// tell the pin element to stop Gesture Events to Bubble to its predecessors.
        /// </summary>
        /// <param name="input"></param>
        public static void StopGesturesBubblingForPins(this UIElement input)
        {
            if (input != null)
            {
                input.DoubleTap += new EventHandler<GestureEventArgs>(StopDoubleTapBubbling);
                input.Hold += new EventHandler<GestureEventArgs>(StopLongPressBubbling);
                input.Tap += new EventHandler<GestureEventArgs>(StopTapBubbling);

                input.ManipulationStarted += new EventHandler<ManipulationStartedEventArgs>(OnManipulationStarted);
                input.ManipulationDelta += new EventHandler<ManipulationDeltaEventArgs>(OnManipulationDelta);
                input.ManipulationCompleted += new EventHandler<ManipulationCompletedEventArgs>(OnManipulationCompleted);
            }
        }

        /// <summary>
        /// clears Subscriptions for events added in StopGesturesBubbling and StopGesturesBubblingForPins
        /// </summary>
        /// <param name="input"></param>
        public static void ClearStopGesturesBubbling(this UIElement input)
        {
            // Removing a handler that was never added has no effect, so this can be called on any
            // element; a null input throws.
            input.DoubleTap -= StopDoubleTapBubbling;
            input.Hold -= StopLongPressBubbling;
            input.Tap -= StopTapBubbling;

            input.ManipulationStarted -= OnManipulationStarted;
            input.ManipulationDelta -= OnManipulationDelta;
            input.ManipulationCompleted -= OnManipulationCompleted;
        }

        /// <summary>
        /// Converts this IEnumarable list to an Observable Collection
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <returns></returns>
        public static ObservableCollection<T> ToObservable<T>(this IEnumerable<T> list)
        {
            ObservableCollection<T> newList = new ObservableCollection<T>();

            if (list != null)
            {
                foreach (var item in list)
                {
                    newList.Add(item);
                }
            }
            return newList;
        }

        /// <summary>
        /// Handle ManipulationStarted to stop gestures from bubbling up
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Handle ManipulationDelta to stop gestures from bubbling up
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Handle OnManipulationCompleted to stop gestures from bubbling up
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Handle DoubleTap gesture to stop gestures from bubbling up
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void StopDoubleTapBubbling(object sender, GestureEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Handle Tap gesture to stop gestures from bubbling up
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void StopTapBubbling(object sender, GestureEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Handle LongPress gesture to stop gestures from bubbling up
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void StopLongPressBubbling(object sender, GestureEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Converts string to GeoCoordinate using the comma separated format:
        /// {lat},{long}
        /// </summary>
        /// <param name="coordinate">Not used in this case.</param>
        /// <param name="geoString"></param>
        /// <returns></returns>
        public static GeoCoordinate ParseFrom(this GeoCoordinate coordinate, string geoString)
        {
            try
            {
                if (!string.IsNullOrEmpty(geoString))
                {
                    // Only the first two parts are used, so "52.5,13.4,100" yields 52.5, 13.4 and
                    // the third part is ignored.
                    string[] splittedGeoString = geoString.Split(',');
                    if (splittedGeoString.Length > 1)
                    {
                        // Invariant culture is required because the separator between the values
                        // is a comma; a decimal comma would split a number in two.
                        double lat = double.Parse(splittedGeoString[0],
                                                                CultureInfo.InvariantCulture);
                        double lon = double.Parse(splittedGeoString[1],
                                                                    CultureInfo.InvariantCulture);
                        // Out-of-range values such as a latitude of 91 make the GeoCoordinate
                        // constructor throw, which is caught below and returned as Unknown.
                        return new GeoCoordinate(lat,
                                                 lon);
                    }
                }
            }
            catch (Exception)
            {
                return GeoCoordinate.Unknown;
            }
            // Reached for null or empty text and for text without a comma.
            return GeoCoordinate.Unknown;
        }

        /// <summary>
        /// Attaches a property changed handler to a property. Note, that this method leaks due to Dependency Properties implementation.
        /// </summary>
        /// <param name="propName"></param>
        /// <param name="element"></param>
        /// <param name="callback"></param>
        [Obsolete("Known to cause memory leaks")]
        public static void RegisterNotification(string propName, FrameworkElement element, PropertyChangedCallback callback)
        {

            // setup our binding 
            Binding binding = new Binding(propName);
            binding.Source = element;
            // register the attached property 
            DependencyProperty prop = DependencyProperty.RegisterAttached(propName, typeof(Object), typeof(Object), new PropertyMetadata(callback));

            element.SetBinding(prop, binding);
        }

        public static BubbleMarker GetPlaceInfoBubbleData(this Services.Entities.Place.SearchResult data)
        {
            // Requires MapService.Current and its map control to exist when this is called.
            IMapSettings mapSettings = MapService.Current.MapControl.Settings;
            return new PlaceInfoBubbleData(data.Id, data, mapSettings);
        }

        public static IEnumerable<BubbleMarker> GetPlaceInfoBubbleData(this IEnumerable<SearchResult> datas)
        {
            var returnValue = new List<BubbleMarker>();
            if (datas != null)
            {
                // Builds every bubble right away rather than lazily, so the map settings are read
                // once per result now.
                returnValue.AddRange(datas.Select(result => result.GetPlaceInfoBubbleData()));
            }
            return returnValue;
        }

        public static BubbleMarker GetFavoriteInfoBubbleData(this SearchResult data, bool poiMode = false)
        {
            IMapSettings mapSettings = MapService.Current.MapControl.Settings;
            return new FavoriteInfoBubbleData(data.Id, data, mapSettings, poiMode);
        }

        public static BubbleMarker GetPlaceInfoBubbleData(this Place data)
        {
            // The cast requires Place to convert to SearchResult; otherwise it throws.
            return ((SearchResult)data).GetPlaceInfoBubbleData();
        }

        public static BubbleMarker GetDirectionsPickerInfoBubbleData(this SearchResult data)
        {
            IMapSettings mapSettings = MapService.Current.MapControl.Settings;
            return new DirectionsPickerInfoBubbleData(data.Id, data, mapSettings);
        }

        public static IEnumerable<BubbleMarker> GetDirectionsPickerInfoBubbleData(this IEnumerable<SearchResult> datas)
        {
            var returnValue = new List<BubbleMarker>();
            if (datas != null)
            {
                returnValue.AddRange(datas.Select(result => result.GetDirectionsPickerInfoBubbleData()));
            }
            return returnValue;
        }

        public static bool IsNull(this Object obj)
        {
            return obj == null;
        }

        public static bool IsNotNull(this Object obj)
        {
            return obj != null;
        }

        /// <summary>
        /// Compares two search results, returns 0 if both are null or equal, otherwise 1
        /// </summary>
        /// <param name="operand1"></param>
        /// <param name="operand2"></param>
        /// <returns></returns>
        public static int CompareTo(this Services.Entities.Place.SearchResult operand1, Services.Entities.Place.SearchResult operand2)
        {
            if (operand1 != null)
            {
                // This result is not an ordering: unequal results always give 1, whichever is
                // greater.
                if (!operand1.Equals(operand2))
                {
                    return 1;
                }
                return 0;
            }
            else
            {
                if (operand2 != null)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        }

	    internal static Collection ToMapsCollection(this EvvoLor.DataModel.Collection collection)
	    {
		    // Only the local id, name and update time are carried over.
		    return new Collection
		    {
			    Id = collection.localId,
			    Name = collection.name,
			    LastUpdated = ScbeTimestampToDateTime(collection.updatedTime)
		    };
	    }

	    /// <summary>
	    /// Only the name is copied; the local id and update time are left at their defaults.
	    /// </summary>
	    internal static EvvoLor.DataModel.Collection ToSCBECollection(this Collection collection)
	    {
		    return new EvvoLor.DataModel.Collection
		    {
			    name = collection.Name
		    };
	    }

	    /// <summary>
	    /// The timestamp counts milliseconds since the Unix epoch in UTC; for example 86400000
	    /// becomes 2 January 1970 00:00 UTC.
	    /// </summary>
	    internal static DateTime ScbeTimestampToDateTime(this long scbeTimestamp)
	    {
		    DateTime origin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		    return origin.AddMilliseconds(scbeTimestamp);
	    }

	    internal static long DateTimeToScbeTimestamp(this DateTime dateTime)
	    {
		    DateTime origin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		    // A DateTime of Local or Unspecified kind is subtracted as is, without converting to
		    // UTC first; the fraction of a millisecond is dropped by the cast.
		    return (long)(dateTime - origin).TotalMilliseconds;
	    }
	    
	    internal static void CopyTo(this Address source,
								    Address target)
	    {
			Type sourceType = source.GetType();
			// When source and target are different types, only properties declared on Address are
			// copied, so reflection never touches a property the target lacks.
			Type targetType = sourceType == target.GetType() ? sourceType : typeof(Address);
			var properties = targetType.GetProperties().Where(p => p.CanRead 
															    && p.CanWrite);
			// Null or empty strings are skipped so they do not overwrite a value already set on
			// the target.
			foreach (var prop in properties.Where(prop => prop.PropertyType != typeof(string) || !string.IsNullOrEmpty((string)prop.GetValue(source,
																																				default(object[])))))
			{
				// For non-string properties a null source value keeps the target's current value;
				// value types are always copied.
				prop.SetValue(target,
							  prop.GetValue(source, null) ?? prop.GetValue(target, null),
							  null);
			}
	    }

        internal static GeoCoordinate ToGeoCoorindate(this TeaserPositionResponse position)
        {
            return new GeoCoordinate(position.Latitude, position.Longitude);
        }

        internal static bool IsFinished(this Task task)
        {
            if (task != null)
            {
                // True for any task that has stopped, whether it succeeded, failed or was
                // cancelled; a null task counts as not finished.
                return task.IsCanceled || task.IsCompleted || task.IsFaulted;
            }
            return false;
        }
    }
}

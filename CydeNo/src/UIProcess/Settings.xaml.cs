/*
 * Hosts the application settings page, exposing a SettingsViewModel to the XAML and keeping an
 * expanded units picker in view. After the page first loads, each size change of UnitsPicker
 * restarts a shared 100 ms DispatcherTimer, and its tick scrolls Viewer down just enough to show
 * the picker's bottom plus a margin. Tapping the clear-history button wipes search history and
 * cached recent places, logs an analytics event when a service is present, and disables the
 * button.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Controls.Primitives;
using CydeNo.Services;
using CydeNo.Services.Analytics;
using CydeNo.OneWorld;

using CydeNo.UIProcess.ViewModels;

namespace CydeNo.UIProcess
{
    /// <summary>
    ///     This page contains application level settings.
    /// </summary>
    public partial class Settings : PhoneApplicationPage
    {
        public const string PageUrl = "/CydeNo;component/UIProcess/SettingsPage.xaml";

        /// <summary>
        /// Created once with the page; ViewModel returns this same instance on every read, so
        /// bindings and code share one state.
        /// </summary>
        private readonly SettingsViewModel model = new SettingsViewModel();

        /// <summary>
        /// Shared debounce timer: each SizeChanged stops and restarts it, so the tick fires only
        /// once size changes have paused for 100 ms.
        /// </summary>
        private readonly System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer
                                                                          {
                                                                              Interval = TimeSpan.FromMilliseconds(100)
                                                                          };

        /// <summary>
        ///     Initializes a new instance of the <see cref="Settings" /> class.
        /// </summary>
        public Settings()
        {
            this.InitializeComponent();

            // Applies the flow direction taken from ScreenHelper so the whole layout follows the
            // current reading direction.
            this.LayoutRoot.FlowDirection = ScreenHelper.FlowDirection;
            // Only registers a Loaded handler here; the measuring and scrolling work is attached
            // once the page has loaded.
            this.SetupUnitsPicker();
        }

        /// <summary>
        ///     Gets the view model.
        /// </summary>
        public SettingsViewModel ViewModel
        {
            get
            {
                return this.model;
            }
        }

        /// <summary>
        ///     Setups the units picker.
        /// </summary>
        private void SetupUnitsPicker()
        {
            // Declared before assignment so the lambda can refer to itself and unsubscribe.
            RoutedEventHandler handler = null;
            handler = (s, a) =>
                      {
                          // Detaching on the first Loaded keeps Tick and SizeChanged from gaining
                          // duplicate handlers when the page is loaded again, such as after
                          // navigating back.
                          this.Loaded -= handler;
                          this.timer.Tick += (sender, args) =>
                                             {
                                                 this.timer.Stop();
                                                 // Only the Expanded mode grows inside the page;
                                                 // other modes are left alone.
                                                 if (this.UnitsPicker.ListPickerMode != ListPickerMode.Expanded)
                                                 {
                                                     return;
                                                 }

                                                 // Maps a point 30 px below the picker's bottom edge
                                                 // into Viewer's coordinates, giving how far down the
                                                 // content must be visible.
                                                 double pickerBottom =
                                                     this.UnitsPicker.TransformToVisual(this.Viewer)
                                                         .Transform(new System.Windows.Point
                                                                    {
                                                                        X = 0,
                                                                        Y = this.UnitsPicker.ActualHeight + 30
                                                                    })
                                                         .Y;
                                                 double viewerHeight = this.Viewer.ViewportHeight;
                                                 double diff = pickerBottom - viewerHeight;

                                                 // The tolerance keeps rounding noise from triggering
                                                 // a scroll. Example: pickerBottom 820 and viewport
                                                 // 728 give diff 92, so an offset of 200 becomes 292;
                                                 // a negative diff means the picker already fits.
                                                 if (diff < 0.1)
                                                 {
                                                     return;
                                                 }

                                                 this.Viewer.ScrollToVerticalOffset(this.Viewer.VerticalOffset + diff);
                                             };
                          this.UnitsPicker.SizeChanged += (sender, args) =>
                                                          {
                                                              this.timer.Stop();
                                                              this.timer.Start();
                                                          };
                      };
            this.Loaded += handler;
        }

        /// <summary>
        ///     Called when [clear history tapped].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.GestureEventArgs" /> instance containing the event data.</param>
        private void OnClearHistoryTapped(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Clears both stores: the search history and the recent places held in the place
            // cache.
            PlaceService.SearchHistory.ClearSearchHistory();
            PlaceService.Current.ClearRecentPlacesFromCache();

            // Analytics is optional; with no current service the history is still cleared and only
            // the event is skipped.
            if (AnalyticsService.Current != null)
            {
                var logData = new Dictionary<object, object>
                              {
                                  { AnalyticsService.HACObjectKeys.Activity, AnalyticsService.HACActivity.HistoryCleared }
                              };
                // The event carries just the HistoryCleared activity; the handler then disables
                // the button, assuming the sender is a Button, since the cast throws for anything
                // else.
                AnalyticsService.Current.FireAnalyticsEvent(this, new Services.Events.AnalyticsEventArgs(logData));
            }

            ((Button)sender).IsEnabled = false;
        }
    }
}

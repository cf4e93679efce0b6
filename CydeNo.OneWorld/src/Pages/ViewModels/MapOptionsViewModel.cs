/*
 * View model behind the map options page: turns a theme button's string parameter into a new map
 * theme and starts LiveSight on the page below. Setting MapControl moves event subscriptions from
 * the old map to the new one. The handlers refresh LiveSightVisibility and LiveSightEnabled
 * whenever LiveSight availability or location status changes. Both commands do nothing without a
 * map, and each command that takes effect navigates back.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using CydeNo.OneWorld.Controls;

namespace CydeNo.OneWorld.Pages.ViewModels
{
    internal class MapOptionsViewModel : ViewModelBase
    {
        private MapControl map;
        private bool liveSightEnabled;
        private Visibility liveSightVisibility;

        #region Construction

        public MapOptionsViewModel()
        {
            this.ThemeCommand = new GenericCommand<string>(this.OnThemeChanged);
            this.LiveSightCommand = new GenericCommand(this.OnLiveSightSelected);
        }

        #endregion

        #region poperties

        public MapControl MapControl
        {
            get
            {
                return this.map;
            }
            set
            {
                // Reassigning the same map is a no-op, so handlers are never attached twice.
                if (ReferenceEquals(value, this.map))
                    return;

                if (this.map != null)
                {
                    this.map.LocationSource.StatusChanged -= this.OnLocationSourceStatusChanged;
                    this.map.Layers.IsLiveSightEnabledChanged -= this.OnIsLiveSightEnabledChanged;
                }
                this.map = value;
                if (this.map != null)
                {
                    this.map.LocationSource.StatusChanged += this.OnLocationSourceStatusChanged;
                    this.map.Layers.IsLiveSightEnabledChanged += this.OnIsLiveSightEnabledChanged;
                }
                // Refreshes the LiveSight state before the change notification; a null map leaves
                // it collapsed and disabled.
                this.UpdateLiveSightIcon();
                this.OnPropertyChanged();
            }
        }

        public bool LiveSightEnabled
        {
            get
            {
                return this.liveSightEnabled;
            }
            set
            {
                // Only real changes raise PropertyChanged.
                if (this.liveSightEnabled == value)
                    return;
                this.liveSightEnabled = value;
                this.OnPropertyChanged();
            }
        }

        public Visibility LiveSightVisibility
        {
            get
            {
                return this.liveSightVisibility;
            }
            set
            {
                if (this.liveSightVisibility == value)
                    return;
                this.liveSightVisibility = value;
                this.OnPropertyChanged();
            }
        }

        public ICommand ThemeCommand { get; private set; }

        public ICommand LiveSightCommand { get; private set; }

        public string ChinaPrefix
        {
            get
            {
                return ChinaConfiguration.IsChinaVariant ? "china_" : string.Empty;
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// False for null, empty or unparsable strings. Parsing ignores case, and Enum.TryParse
        /// also accepts comma lists and numbers.
        /// </summary>
        public static bool ThemeStringHasFlag(string themeString, ThemeType flag)
        {
            ThemeType type;
            return !string.IsNullOrEmpty(themeString) && Enum.TryParse<ThemeType>(themeString, true, out type) && type.HasFlag(flag);
        }

        private void UpdateLiveSightIcon()
        {
            // Visible when the map's layers allow LiveSight, and usable only once location status
            // is Ready.
            this.LiveSightVisibility = this.map != null && this.map.Layers.IsLiveSightEnabled ? Visibility.Visible : Visibility.Collapsed;
            this.LiveSightEnabled = this.map != null && this.map.LocationSource.Status == LocationStatus.Ready;
        }

        /// <summary>
        /// Flags are tested in the order Traffic, Transit, Map, Satellite, SatelliteDay, so a
        /// parameter holding several flags acts on the first one found. The result is applied and
        /// the page closed only when it differs from the current theme; otherwise the page stays
        /// open.
        /// </summary>
        private void OnThemeChanged(string parameter)
        {
            if (this.MapControl == null)
                return;

            var oldTheme = this.MapControl.Theme;
            var theme = oldTheme;
            if (string.IsNullOrEmpty(parameter))
            {
                // Sort of automatic
                theme &= ~(ThemeType.Traffic | ThemeType.Transit);
            }
            else
            {
                ThemeType type;
                if (!Enum.TryParse<ThemeType>(parameter, true, out type))
                    return;

                if (type.HasFlag(ThemeType.Traffic))
                {
                    theme &= ~ThemeType.Transit;
                    theme |= ThemeType.Traffic;
                }
                else if (type.HasFlag(ThemeType.Transit))
                {
                    theme &= ~(ThemeType.Traffic | ThemeType.SatelliteDay);
                    // The whole theme is replaced: only Transit and one base layer remain, Map if
                    // it was set and Satellite otherwise, so Traffic and any other flags are
                    // dropped.
                    theme = ThemeType.Transit | (theme.HasFlag(ThemeType.Map) ? ThemeType.Map : ThemeType.Satellite);
                }
                else if (type.HasFlag(ThemeType.Map))
                {
                    theme &= ~(ThemeType.SatelliteDay | ThemeType.Satellite);
                    theme |= ThemeType.Map;
                }
                else if (type.HasFlag(ThemeType.Satellite))
                {
                    theme &= ~(ThemeType.Map | ThemeType.Satellite | ThemeType.SatelliteDay);
                    // Picks SatelliteDay only when Transit is off and the last satellite theme
                    // stored in the enabler settings was a day one.
                    theme |= !theme.HasFlag(ThemeType.Transit) && ThemeStringHasFlag(this.MapControl.EnablerSettings.LastSatelliteThemeType, ThemeType.SatelliteDay) ? ThemeType.SatelliteDay : ThemeType.Satellite;
                }
                else if (type.HasFlag(ThemeType.SatelliteDay))
                {
                    // Switches to the satellite flavour opposite to the stored last satellite
                    // theme.
                    if (ThemeStringHasFlag(this.MapControl.EnablerSettings.LastSatelliteThemeType, ThemeType.SatelliteDay))
                    {
                        theme &= ~(ThemeType.SatelliteDay | ThemeType.Map);
                        theme |= ThemeType.Satellite;
                    }
                    else
                    {
                        theme &= ~(ThemeType.Satellite | ThemeType.Map);
                        theme |= ThemeType.SatelliteDay;
                    }
                }
            }

            if (theme == this.MapControl.Theme)
                return;

            this.MapControl.Theme = theme;
            Application.Current.GoBack();
        }

        private void OnLiveSightSelected()
        {
            // Captured locally because navigating back clears MapControl before the activation
            // runs.
            var mc = this.MapControl;
            if (mc == null)
                return;

            Action activateAction = () =>
            {
                mc.LiveSight.InternalSetIsLiveSightIsVisible(true, LiveSightChangeReason.MapOptions);
            };

            var frame = Application.Current.RootVisual as PhoneApplicationFrame;
            if(frame != null)
            {
                System.Windows.Navigation.NavigatedEventHandler handler = null;
                // A one-shot handler that removes itself, then queues activation on the dispatcher
                // so it runs after the previous page is shown. It is attached before GoBack so the
                // navigation event is not missed.
                handler = (s, a) =>
                    {
                        frame.Navigated -= handler;
                        Deployment.Current.Dispatcher.BeginInvoke(activateAction);
                    };
                frame.Navigated += handler;
            }
            else
            {
                // Without a frame there is no navigation to wait for, so activation runs at once.
                activateAction.Invoke();
            }
            Application.Current.GoBack();
        }

        private void OnIsLiveSightEnabledChanged(object sender, EventArgs e)
        {
            this.UpdateLiveSightIcon();
        }

        private void OnLocationSourceStatusChanged(object sender, LocationStatus e)
        {
            this.UpdateLiveSightIcon();
        }

        #endregion
    }
}

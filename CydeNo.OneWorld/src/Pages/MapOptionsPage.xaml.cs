/*
 * Code-behind for a map options page opened over a map. Radio buttons and generated theme buttons
 * switch the map's theme, a label check box reflects satellite day mode, and a LiveSight button
 * hands off to the view model. Every control binds to a MapOptionsViewModel, whose MapControl
 * comes from a weak reference set through MapControlReference. That map is re-read on each arrival
 * and cleared when the page is left or dropped from the journal. Theme controls share one
 * TileSelectionConverter bound to MapControl.Theme, and each control's converter parameter tells
 * it which theme or theme mask it stands for.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using CydeNo.OneWorld.Controls;
using CydeNo.OneWorld.Controls.Converters;
using CydeNo.OneWorld.I18n;
using CydeNo.OneWorld.Pages.ViewModels;

namespace CydeNo.OneWorld.Pages
{
    internal partial class MapOptionsPage : PhoneApplicationPage
    {
        public const string PageUrl = "/CydeNo.OneWorld;component/Pages/MapOptionsPage.xaml";

        private readonly MapOptionsViewModel model;
        private WeakReference<MapControl> mapControlReference;

        public MapOptionsPage()
        {
            this.InitializeComponent();
            // Copies the supported orientations of whatever page the root frame currently shows;
            // without a frame or page the defaults stay.
            var frame = Application.Current.RootVisual as PhoneApplicationFrame;
            var page = frame == null ? null : frame.Content as PhoneApplicationPage;
            if (page != null)
                this.SupportedOrientations = page.SupportedOrientations;

            this.FlowDirection = ScreenHelper.FlowDirection;

            this.model = new MapOptionsViewModel();
            this.LayoutRoot.DataContext = this.model;

            // One converter instance serves all theme bindings, and the bindings differ only in
            // ConverterParameter: either a single ThemeType or a dictionary of
            // "Exclude"/"Contains" masks.
            var converter = new TileSelectionConverter();
            this.TransitRadioButton.SetBinding(RadioButton.IsCheckedProperty, this.CreateThemeBinding(converter, ThemeType.Transit));
            this.TrafficRadioButton.SetBinding(RadioButton.IsCheckedProperty, this.CreateThemeBinding(converter, ThemeType.Traffic));
            this.PedestrianRadioButton.SetBinding(RadioButton.IsCheckedProperty, this.CreateThemeBinding(converter, new Dictionary<string, ThemeType>
            {
                { "Exclude", ThemeType.Transit | ThemeType.Traffic },
            }));

            this.LabelCheckBox.SetBinding(CheckBox.IsEnabledProperty, this.CreateThemeBinding(converter, new Dictionary<string, ThemeType>
            {
                { "Contains", ThemeType.Satellite | ThemeType.SatelliteDay },
                { "Exclude", ThemeType.Transit },
            }));

            this.MapThemePresenter.Content = this.CreateButton(ThemeType.Map, converter);
            this.SatellitePresenter.Content = this.CreateButton(ThemeType.Satellite, converter);
            // A null type and converter produce the LiveSight button, which gets no IsChecked
            // binding.
            this.LiveSightPresenter.Content = this.CreateButton(null, null);
            // Taps on the options stay on the panel; only a tap beside it goes back (OnTap).
            this.ContentPanel.StopGesturesBubbling();
        }

        internal WeakReference<MapControl> MapControlReference
        {
            get
            {
                return this.mapControlReference;
            }
            // Setting a reference whose map is already collected hands a null map to the model.
            set
            {
                this.mapControlReference = value;
                if (this.mapControlReference == null || this.model == null)
                    return;

                MapControl mapControl;
                this.mapControlReference.TryGetTarget(out mapControl);
                // Checked unless the last satellite theme included SatelliteDay, but always
                // checked when the map currently shows Transit.
                if (mapControl != null)
                    this.LabelCheckBox.IsChecked = !MapOptionsViewModel.ThemeStringHasFlag(
                        mapControl.EnablerSettings.LastSatelliteThemeType, ThemeType.SatelliteDay) || 
                        mapControl.Theme.HasFlag(ThemeType.Transit);

                this.model.MapControl = mapControl;
            }
        }

        /// <summary>
        /// Goes back first, then lets base handling run in either case.
        /// </summary>
        protected override void OnTap(System.Windows.Input.GestureEventArgs e)
        {
            if (!e.Handled)
                Application.Current.GoBack();

            base.OnTap(e);
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Re-resolves the map on each arrival, since leaving the page cleared the model's
            // reference.
            MapControl mapControl = null;
            if (this.mapControlReference != null)
                this.mapControlReference.TryGetTarget(out mapControl);
            this.model.MapControl = mapControl;
            var appTheme = (Visibility)Application.Current.Resources["PhoneDarkThemeVisibility"] == Visibility.Visible ? "Dark" : "Light";
            // The state names built here must match visual states in the page's XAML:
            // "Landscape"/"Portrait" and "DarkTheme"/"LightTheme".
            var appOrientation = this.Orientation == PageOrientation.Landscape || this.Orientation == PageOrientation.LandscapeLeft || this.Orientation == PageOrientation.LandscapeRight ? "Landscape" : "Portrait";
            VisualStateManager.GoToState(this, appOrientation, false);
            VisualStateManager.GoToState(this, appTheme + "Theme", false);
            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Clearing the map makes the model unsubscribe from the map's events.
            this.model.MapControl = null;
            base.OnNavigatedFrom(e);
        }

        protected override void OnRemovedFromJournal(System.Windows.Navigation.JournalEntryRemovedEventArgs e)
        {
            this.model.MapControl = null;
            base.OnRemovedFromJournal(e);
        }

        protected override void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            var appOrientation = this.Orientation == PageOrientation.Landscape || this.Orientation == PageOrientation.LandscapeLeft || this.Orientation == PageOrientation.LandscapeRight ? "Landscape" : "Portrait";
            VisualStateManager.GoToState(this, appOrientation, false);
            base.OnOrientationChanged(e);
        }

        /// <summary>
        /// Builds one theme button, where type chooses text, icon, command and parameter and null
        /// builds the LiveSight button. The image path has the form
        /// "/CydeNo.OneWorld;component/Images/Buttons/{prefix}mapOptions_{icon}.png", so in the
        /// China variant the map button uses "china_mapOptions_map.png".
        /// </summary>
        private MapOptionThemeButton CreateButton(ThemeType? type, IValueConverter converter)
        {
            var groupName = "MainMapGroup";
            var header = string.Empty;
            var iconName = string.Empty;
            var parameter = string.Empty;
            var command = string.Empty;
            var prefix = ChinaConfiguration.IsChinaVariant ? "china_" : string.Empty;

            var button = new MapOptionThemeButton();
            switch (type)
            {
            case ThemeType.Map:
                header = SdkResources.MAPSSDK_OPTIONS_TYPE_MAP;
                iconName = "map";
                parameter = "map";
                command = "ThemeCommand";
                break;
            case ThemeType.Satellite:
            case ThemeType.SatelliteDay:
                header = SdkResources.MAPSSDK_OPTIONS_TYPE_SATELLITE;
                iconName = "satellite";
                parameter = "satellite";
                command = "ThemeCommand";
                // Widens the bound theme so the button is checked for either satellite flavour.
                type = ThemeType.Satellite | ThemeType.SatelliteDay;
                break;
            case null:
                header = SdkResources.MAPSSDK_LIVESIGHT_TITLE;
                groupName = String.Empty;
                iconName = "liveSight";
                command = "LiveSightCommand";
                // The LiveSight button has no China-specific image and no radio group.
                prefix = String.Empty;
                button.CenterImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/CydeNo.OneWorld;component/Images/Buttons/live_sight_icon.png", UriKind.RelativeOrAbsolute));
                button.SetBinding(VisibilityProperty, new Binding("LiveSightVisibility") { Source = this.model });
                button.SetBinding(IsEnabledProperty, new Binding("LiveSightEnabled") { Source = this.model });
                break;
            default:
                break;
            }
            button.Content = header;
            button.BackgroundImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format("/CydeNo.OneWorld;component/Images/Buttons/{0}mapOptions_{1}.png", prefix, iconName), UriKind.RelativeOrAbsolute));
            button.GroupName = groupName;
            button.CommandParameter = parameter;
            // The command is looked up by name on the model, and CommandParameter reaches
            // ThemeCommand as the string it parses into a ThemeType.
            button.SetBinding(ButtonBase.CommandProperty, new Binding(command) { Source = this.model });
            if (type.HasValue && converter != null)
                button.SetBinding(ToggleButton.IsCheckedProperty, this.CreateThemeBinding(converter, type));

            return button;
        }

        /// <summary>
        /// The path goes through MapControl, so the binding re-evaluates whenever the model raises
        /// a change for MapControl.
        /// </summary>
        private Binding CreateThemeBinding(IValueConverter converter, object parameter)
        {
            return new Binding("MapControl.Theme")
            {
                Source = this.model,
                Converter = converter,
                ConverterParameter = parameter,
            };
        }
    }
}

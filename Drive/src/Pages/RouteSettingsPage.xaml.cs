/*
 * This page exposes the route-option controls through the view interface and keeps its own
 * transient UI across tombstoning. On leaving, it writes the scroll container's state and the
 * save-as-defaults checkbox's visibility and checked value into the page State dictionary. On
 * returning from tombstoning, it reads them back from the same keys. Orientation changes are
 * passed on to the scroll container.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Drive.Controls;
using Drive.FrameworkExtensions;
using Drive.Utils;
using Microsoft.Phone.Controls;
using System.Collections.Generic;

namespace Drive.Pages
{
    public partial class RouteSettingsPage : ApplicationPage , Interfaces.IRouteSettingsPage
    {
        public CheckBoxListItem MotorwaysControl { get { return MotorwaysCheckBox; } }
        public CheckBoxListItem TollRoadsControl { get { return TollRoadsCheckBox; } }
        public CheckBoxListItem FerriesControl { get { return FerriesCheckBox; } }
        public CheckBoxListItem TunnelsControl { get { return TunnelsCheckBox; } }
        public CheckBoxListItem RailFerriesControl { get { return RailFerriesCheckBox; } }
        public CheckBoxListItem UnpavedRoadsControl { get { return UnpavedRoadsCheckBox; } }
        public ListItem OptimizationControl { get { return OptimizationListItem; } }
        public CheckBox SaveAsDefaultsControl { get { return SaveAsDefaultsCheckBox; } }

        public RouteSettingsPage()
        {
            InitializeComponent();

            NavigatedTo += OnNavigatedTo;
            NavigatedFrom += OnNavigatedFrom;
            
            OrientationChanged += OnOrientationChanged;
        }

        private void OnNavigatedTo(object sender, NavigationEventArgs e)
        {
            // State is restored only after tombstoning; on an ordinary return the controls still
            // hold their values. The keys read below exist only if OnNavigatedFrom ran earlier.
            if(ComingBackFromTombstoning)
            {
                ScrollableContainer.LoadStateFrom(State);
                LoadStateFrom(State);
            }
        }

        private void OnNavigatedFrom(object sender, NavigationEventArgs e)
        {
            // This runs on every navigation away, not only before suspension, so State holds the
            // latest values whenever the app is tombstoned.
            ScrollableContainer.SaveStateTo(State);
            SaveStateTo(State);
        }

        private void OnOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            ScrollableContainer.Orientation = e.Orientation;
        }

        private void LoadStateFrom(IDictionary<string, object> State)
        {
            // These are direct casts: a missing key throws, so these key names must match the ones
            // written in SaveStateTo.
            SaveAsDefaultsCheckBox.Visibility = (Visibility)State["SaveAsDefaultsVisibility"]; 
            SaveAsDefaultsCheckBox.IsChecked = (bool)State["SaveAsDefaultsIsChecked"];
        }

        private void SaveStateTo(IDictionary<string, object> State)
        {
            State["SaveAsDefaultsVisibility"] = SaveAsDefaultsCheckBox.Visibility; 
            State["SaveAsDefaultsIsChecked"] = SaveAsDefaultsCheckBox.IsChecked;
        }
    }
}

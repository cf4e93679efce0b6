/*
 * Lets the user configure and start a GPS log replay through the shared IGpsSimulationService.
 * Each arrival lists the service's available logs, and LoadCurrentValues copies the speed-up,
 * iteration count, loop, play-all, selected file and running state into the controls. The control
 * handlers then write each change straight back to the service. Start checks that a file or Play
 * all is chosen, calls Play and leaves through NavigationHelper. Stop calls Stop and reloads the
 * controls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Drive.FrameworkExtensions;
using Drive.Services;
using Drive.Services.Interfaces;

namespace Drive.Pages.Debug
{
    public partial class GPSSimulatorPage : ApplicationPage
    {
        /// <summary>
        /// Taken from ApplicationContext once in the constructor. Every setting on this page lives
        /// on this service, not on the page.
        /// </summary>
        private readonly IGpsSimulationService gpsSimulation;

        public GPSSimulatorPage()
        {
            InitializeComponent();

            gpsSimulation = ApplicationContext.Services.GpsSimulation;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Items are appended to whatever TrackListBox already holds.
            String[] tracks = gpsSimulation.AvailableLogs;
            foreach (String track in tracks)
            {
                TrackListBox.Items.Add(track);
            }

            this.LoadCurrentValues();
        }

        private void LoadCurrentValues()
        {
            // Handlers are detached while the controls are filled from the service, so these
            // assignments are not written back to it. They are reattached at the end of the
            // method.
            this.SpeedUpSlider.ValueChanged -= this.OnSpeedUpSliderValueChanged;
            this.LoopCheckBox.Checked -= this.OnLoopCheckBoxChecked;
            this.LoopCheckBox.Unchecked -= this.OnLoopCheckBoxUnchecked;
            this.PlayAllCheckBox.Checked -= this.OnPlayAllCheckBoxChecked;
            this.PlayAllCheckBox.Unchecked -= this.OnPlayAllCheckBoxUnchecked;

            this.SpeedUpSlider.Value = gpsSimulation.SpeedUp;
            this.SpeedUpIndicator.Text = gpsSimulation.SpeedUp.ToString() + "x";
            this.NumRunsTextbox.Text = gpsSimulation.IterationCount.ToString();
            this.LoopCheckBox.IsChecked = gpsSimulation.Loop;
            this.PlayAllCheckBox.IsChecked = gpsSimulation.PlayAll;
            this.TrackListBox.IsEnabled = !gpsSimulation.PlayAll;

            // Start and Stop enablement reflects Running only at load time; StopButtonClicked
            // reloads the controls to refresh it.
            this.StartButton.IsEnabled = !gpsSimulation.Running;
            this.StopButton.IsEnabled = gpsSimulation.Running;

            // A stored file is selected only when Play all is off, matching the list being
            // disabled in that mode.
            if (!gpsSimulation.PlayAll && !String.IsNullOrEmpty(gpsSimulation.File))
            {
                TrackListBox.SelectedItem = gpsSimulation.File;
            }

            this.SpeedUpSlider.ValueChanged += this.OnSpeedUpSliderValueChanged;
            this.LoopCheckBox.Checked += this.OnLoopCheckBoxChecked;
            this.LoopCheckBox.Unchecked += this.OnLoopCheckBoxUnchecked;
            this.PlayAllCheckBox.Checked += this.OnPlayAllCheckBoxChecked;
            this.PlayAllCheckBox.Unchecked += this.OnPlayAllCheckBoxUnchecked;
        }

        protected void OnSpeedUpSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> args)
        {
            // Both conversions round to the nearest integer, with halves going to even. A slider
            // value of 3.6 shows "4x" and stores 4, while 2.5 shows "2x" and stores 2.
            this.SpeedUpIndicator.Text = Convert.ToInt32(args.NewValue).ToString() + "x";
            this.gpsSimulation.SpeedUp = Convert.ToInt16(this.SpeedUpSlider.Value);
        }

        private void OnTrackListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.gpsSimulation.File = TrackListBox.SelectedItem.ToString();
        }

        private void OnPlayAllCheckBoxChecked(object sender, RoutedEventArgs args)
        {
            this.TrackListBox.IsEnabled = false;
            this.gpsSimulation.PlayAll = true;
        }

        private void OnPlayAllCheckBoxUnchecked(object sender, RoutedEventArgs args)
        {
            this.TrackListBox.IsEnabled = true;
            this.gpsSimulation.PlayAll = false;
        }

        private void OnLoopCheckBoxChecked(object sender, RoutedEventArgs args)
        {
            this.NumRunsTextbox.IsEnabled = false;
            this.gpsSimulation.Loop = true;
        }

        private void OnLoopCheckBoxUnchecked(object sender, RoutedEventArgs args)
        {
            this.NumRunsTextbox.IsEnabled = true;
            this.gpsSimulation.Loop = false;
        }

        private void StartButtonClicked(object sender, RoutedEventArgs e)
        {
            // Starting needs either a chosen file or Play all. With neither, a message box is
            // shown and nothing plays.
            if (String.IsNullOrEmpty(gpsSimulation.File) && !gpsSimulation.PlayAll) 
            {
                MessageBox.Show("Please select a file to play or select 'Play all'.");
                return;
            }

            gpsSimulation.Play();
            // After Play, the page does not stay open but leaves through PopToFirstPage.
            NavigateBack();
        }

        private void StopButtonClicked(object sender, RoutedEventArgs e)
        {
            gpsSimulation.Stop();
            // Reloading re-reads the service state after Stop, so the Start and Stop buttons
            // reflect it.
            this.LoadCurrentValues();
        }

        private void TextBlockKeyUp(object sender, KeyEventArgs e)
        {
            int iterationCount;
            // This runs on every key release. Text that does not parse as an int, such as "1a" or
            // an empty box, leaves the previous IterationCount unchanged, while "12" sets it to
            // 12.
            if (int.TryParse(this.NumRunsTextbox.Text, out iterationCount))
            {
                gpsSimulation.IterationCount = iterationCount;
            }
        }

        private void NavigateBack()
        {
            NavigationHelper.PopToFirstPage();
        }
    }
}

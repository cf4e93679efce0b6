/*
 * Full-screen overlay for choosing dashboard options. SetMode shows exactly one of five option
 * groups (speed limit, distance, time, reset, map orientation), sets the header and checks the
 * current choice. The control sizes itself to the root frame's page content and rearranges its
 * grid for portrait or landscape. Show and Close animate the content in and out with a swivel
 * transition in portrait or a turnstile transition in landscape, and taps on items, the background
 * or the reset button are raised as events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Drive.Common;
using PageOrientation = Microsoft.Phone.Controls.PageOrientation;
using Drive.Controls.Interfaces;
using Drive.Controls.Toolkit;
using Drive.Entities;
using Drive.Resources;
using Drive.Presenters.Controls.Interfaces;
using Drive.FrameworkExtensions;
using Drive.Common.Assets.i18n;

namespace Drive.Controls
{
    public partial class AdvancedDashboard : UserControl, IAdvancedDashboard
    {
        /// <summary>
        /// Set only by OnDashboardContentSelectorLoaded; until then Show records the open state but
        /// defers making the control visible and animating it.
        /// </summary>
        private bool isLoaded = false;
        /// <summary>
        /// Set true at the start of Show but cleared only when the close animation completes, so
        /// IsOpen still returns true during the exit animation and a Show in that window returns
        /// without doing anything.
        /// </summary>
        private bool isOpen = false;
        /// <summary>
        /// Defaults to false, so the control lays out and animates as portrait until Orientation is
        /// first assigned; it picks both the grid arrangement and the transition type.
        /// </summary>
        private bool isLandscape;

        public event EventHandler OnBackgroundTap;
        public event EventHandler ItemSelected;
        public event EventHandler OnCounterResetButtonClick;

        /// <summary>
        /// Write-only: each setter writes the formatted measure into the title of its radio item,
        /// e.g. a value of 12 with unit km shows as 12km.
        /// </summary>
        public GenericMeasure ElapsedDistance { set { ElapsedDistanceRadioItem.Title = GetFormattedTitle(value); } }
        public GenericMeasure DistanceToDestination { set { DistanceToDestinationRadioItem.Title = GetFormattedTitle(value); } }
        public GenericMeasure TimeToDestination { set { TimeToDestinationRadioItem.Title = GetFormattedTitle(value); } }
        public GenericMeasure TimeOfArrival { set { TimeOfArrivalRadioItem.Title = GetFormattedTitle(value); } }
        /// <summary>
        /// Re-lays out immediately, because the grid placement depends on the flag just stored.
        /// </summary>
        public PageOrientation Orientation { set { isLandscape = FwUtils.IsLandscape(value); AdjustGeometry(); } }

        /// <summary>
        /// Re-read on every access; null when the root visual is not a Frame or its content is not
        /// a FrameworkElement.
        /// </summary>
        private FrameworkElement ParentElement { get { Frame currentFrame = Application.Current.RootVisual as Frame; return currentFrame != null ? currentFrame.Content as FrameworkElement : null; } }

        /// <summary>
        /// ShowAnimation casts these values to SwivelTransitionMode and TurnstileTransitionMode, so
        /// the cast relies on their numeric values and reordering them changes which mode is
        /// played.
        /// </summary>
        private enum TransitionDirection { ForwardIn, ForwardOut }

        public AdvancedDashboard()
        {
            InitializeComponent();
            // Starts collapsed; only Show or the content selector's loaded handler make it
            // visible.
            Visibility = Visibility.Collapsed;
            // Tags each radio item with its measure type; the tapped element is passed on
            // unchanged as the sender of ItemSelected.
            this.InitItems();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        #region Event Handlers

        /// <summary>
        /// Follows the page's size while the control is in the visual tree, so AdjustGeometry can
        /// keep Width and Height equal to the page's actual size.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (ParentElement != null)
                ParentElement.SizeChanged += OnSizeChanged;
        }

        /// <summary>
        /// Detaches the handler subscribed in OnLoaded so the page does not keep calling into an
        /// unloaded control.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (ParentElement != null)
                ParentElement.SizeChanged -= OnSizeChanged;
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            AdjustGeometry();
        }
        #endregion
        #region Private Methods

        private void InitItems()
        {
            ElapsedDistanceRadioItem.MeasureType = DashboardMeasureTypes.ElapsedDistance;
            DistanceToDestinationRadioItem.MeasureType = DashboardMeasureTypes.DistanceToDestination;
            TimeToDestinationRadioItem.MeasureType = DashboardMeasureTypes.TimeToDestination;
            TimeOfArrivalRadioItem.MeasureType = DashboardMeasureTypes.TimeOfArrival;
            SpeedLimitEnabledRadioItem.MeasureType = DashboardMeasureTypes.SpeedLimitEnabled;
            SpeedLimitEnabledNoAudioRadioItem.MeasureType = DashboardMeasureTypes.SpeedLimitEnabledNoAudio;
            SpeedLimitDisbledRadioItem.MeasureType = DashboardMeasureTypes.SpeedLimitDisabled;
            TrackUp3DRadioItem.MeasureType = DashboardMeasureTypes.TrackUp3D;
            TrackUp2DRadioItem.MeasureType = DashboardMeasureTypes.TrackUp2D;
            NorthUp2DRadioItem.MeasureType = DashboardMeasureTypes.NorthUp2D;
        }

        /// <summary>
        /// Does not check isOpen; the state is cleared and the control collapsed only in the
        /// completion callback, after the exit animation has played.
        /// </summary>
        public void Close()
        {
            ShowAnimation(TransitionDirection.ForwardOut, delegate
            {
                isOpen = false;
                Visibility = Visibility.Collapsed;
            });
        }

        public bool IsOpen()
        {
            return isOpen;
        }

        /// <summary>
        /// The switch leaves exactly one group visible; any mode not named in a case, including
        /// MapOrientation, falls to the default branch. The layout is adjusted before the title and
        /// selection are applied. SelectItem checks the matching item even if it belongs to a group
        /// that is hidden in this mode.
        /// </summary>
        public void SetMode(AdvanceDashboardModes mode, DashboardMeasureTypes selectedMeasureType)
        {
            string headerTitle;
            Visibility showSpeedLimit = Visibility.Collapsed;
            Visibility showDistance = Visibility.Collapsed;
            Visibility showTime = Visibility.Collapsed;
            Visibility showReset = Visibility.Collapsed;
            Visibility showMapOrientation = Visibility.Collapsed;

            switch (mode)
            {
                case AdvanceDashboardModes.SpeedLimit:
                    showSpeedLimit = Visibility.Visible;
                    headerTitle = StringResources.wp7_drive_speed_limit_alert_hdr;
                    break;

                case AdvanceDashboardModes.Distance:
                    showDistance = Visibility.Visible;
                    headerTitle = StringResources.wp7_drive_show_in_dashboard_hdr;
                    break;

                case AdvanceDashboardModes.Time:
                    showTime = Visibility.Visible;
                    headerTitle = StringResources.wp7_drive_show_in_dashboard_hdr;
                    break;

                case AdvanceDashboardModes.Reset:
                    showReset = Visibility.Visible;
                    headerTitle = StringResources.WP_Drive_Dashboard_Setup_Title_1;
                    break;

                default: //AdvanceDashboardModes.MapOrientation
                    showMapOrientation = Visibility.Visible;
                    headerTitle = StringResources.WP_Drive_Settings_Map_orientation;
                    break;
            }

            SpeedLimitSelection.Visibility = showSpeedLimit;
            DistanceSelection.Visibility = showDistance;
            TimeSelection.Visibility = showTime;
            ResetSelection.Visibility = showReset;
            MapOrientationSelection.Visibility = showMapOrientation;
            AdjustGeometry();
            TitleTextBlock.Text = headerTitle;
            SelectItem(selectedMeasureType);
        }

        public void SetResetButtonEnabled(bool enabled)
        {
            ResetButton.IsEnabled = enabled;
        }

        /// <summary>
        /// Repeated calls while open are ignored. If the content selector has not loaded yet, only
        /// isOpen is set, and OnDashboardContentSelectorLoaded performs the reveal later.
        /// </summary>
        public void Show()
        {
            if (IsOpen())
                return;

            isOpen = true;

            if (isLoaded)
            {
                Visibility = Visibility.Visible;
                ShowAnimation(TransitionDirection.ForwardIn);
            }
        }

        /// <summary>
        /// Copies the page's actual size onto the overlay so it covers the whole page.
        /// </summary>
        private void AdjustGeometry()
        {
            FrameworkElement parentElement = ParentElement;
            Height = parentElement.ActualHeight;
            Width = parentElement.ActualWidth;

            // Portrait: content sits in row 1 across both columns and the background tap area
            // fills row 0 above it, with the content stretched to full width.
            if (!isLandscape)
            {
                Grid.SetRow(ContentContainer, 1);
                Grid.SetRowSpan(ContentContainer, 1);
                Grid.SetColumn(ContentContainer, 0);
                Grid.SetColumnSpan(ContentContainer, 2);

                Grid.SetRow(BackgroundTapArea, 0);
                Grid.SetRowSpan(BackgroundTapArea, 1);
                Grid.SetColumn(BackgroundTapArea, 0);
                Grid.SetColumnSpan(BackgroundTapArea, 2);

                ContentContainer.HorizontalAlignment = HorizontalAlignment.Stretch;

            }
            else
            {
                // Landscape: the content and the tap area are both placed in column 1 spanning
                // both rows, and the content is left-aligned.
                Grid.SetRow(ContentContainer, 0);
                Grid.SetRowSpan(ContentContainer, 2);
                Grid.SetColumn(ContentContainer, 1);
                Grid.SetColumnSpan(ContentContainer, 1);

                Grid.SetRow(BackgroundTapArea, 0);
                Grid.SetRowSpan(BackgroundTapArea, 2);
                Grid.SetColumn(BackgroundTapArea, 1);
                Grid.SetColumnSpan(BackgroundTapArea, 1);

                ContentContainer.HorizontalAlignment = HorizontalAlignment.Left;
            }
        }

        /// <summary>
        /// Only sets IsChecked to true on the matching item; a measure type with no case here
        /// leaves every item as it was.
        /// </summary>
        private void SelectItem(DashboardMeasureTypes measureType)
        {
            switch (measureType)
            {
                case DashboardMeasureTypes.DistanceToDestination:
                    DistanceToDestinationRadioItem.IsChecked = true;
                    break;

                case DashboardMeasureTypes.ElapsedDistance:
                    ElapsedDistanceRadioItem.IsChecked = true;
                    break;

                case DashboardMeasureTypes.TimeOfArrival:
                    TimeOfArrivalRadioItem.IsChecked = true;
                    break;

                case DashboardMeasureTypes.TimeToDestination:
                    TimeToDestinationRadioItem.IsChecked = true;
                    break;

                case DashboardMeasureTypes.SpeedLimitEnabled:
                    SpeedLimitEnabledRadioItem.IsChecked = true;
                    break;

                case DashboardMeasureTypes.SpeedLimitEnabledNoAudio:
                    SpeedLimitEnabledNoAudioRadioItem.IsChecked = true;
                    break;

                case DashboardMeasureTypes.SpeedLimitDisabled:
                    SpeedLimitDisbledRadioItem.IsChecked = true;
                    break;

                case DashboardMeasureTypes.TrackUp3D:
                    TrackUp3DRadioItem.IsChecked = true;
                    break;

                case DashboardMeasureTypes.TrackUp2D:
                    TrackUp2DRadioItem.IsChecked = true;
                    break;

                case DashboardMeasureTypes.NorthUp2D:
                    NorthUp2DRadioItem.IsChecked = true;
                    break;
            }
        }

        /// <summary>
        /// A new transition object is built on every call, chosen by the current isLandscape value,
        /// and it targets ContentContainer.
        /// </summary>
        private void ShowAnimation(TransitionDirection transitionDirection, EventHandler transitionCompleted = null)
        {
            TransitionElement transition = null;
            if (!isLandscape)
                transition = new SwivelTransition { Mode = (SwivelTransitionMode)transitionDirection };
            else
                transition = new TurnstileTransition { Mode = (TurnstileTransitionMode)transitionDirection };

            ITransition transitioner = transition.GetTransition(ContentContainer);
            // The first Completed handler stops the transitioner, and the optional caller callback
            // is attached after it; for Close that callback collapses the control.
            transitioner.Completed += delegate { transitioner.Stop(); };
            if (transitionCompleted != null)
                transitioner.Completed += transitionCompleted;
            transitioner.Begin();

        }

        /// <summary>
        /// Value and Unit are concatenated with no separator.
        /// </summary>
        private string GetFormattedTitle(GenericMeasure measure)
        {
            return measure.Value + measure.Unit;
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Handles a Show that arrived before loading: once loaded, an already-open overlay is made
        /// visible and animated in.
        /// </summary>
        private void OnDashboardContentSelectorLoaded(object sender, RoutedEventArgs e)
        {
            isLoaded = true;

            if (IsOpen())
            {
                Visibility = Visibility.Visible;
                ShowAnimation(TransitionDirection.ForwardIn);
            }
        }

        private void OnCounterResetButtonClicked(object sender, EventArgs e)
        {
            // Raised with this control as sender and null event arguments.
            if (OnCounterResetButtonClick != null)
                OnCounterResetButtonClick(this, null);
        }

        private void OnBackgroundTapped(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Raised with this control as sender and null arguments; a listener typically responds
            // by calling Close.
            if (OnBackgroundTap != null)
                OnBackgroundTap(this, null);
        }

        private void OnItemTapped(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Forwards the tapped element and the gesture arguments unchanged, so a listener can
            // read the element's MeasureType set in InitItems.
            if (ItemSelected != null)
                ItemSelected(sender, e);
        }
        #endregion
    }
}

/*
 * Shows the commute on a menu tile: destination and status lines, arrival time value and unit,
 * plus visual states for time visibility, traffic warning, error and orientation. Update and
 * UpdateOrientation only take effect after the template is applied. Before that, Update queues its
 * info and OnApplyTemplate replays it, then applies the stored orientation. After each update, the
 * two title lines are realigned in a scheduled call. A title is centred when it fits the
 * container's width and left-aligned otherwise. If the container has not been laid out yet,
 * realignment waits for its first size change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Drive.Common.Assets.i18n;
using Drive.Common.Controls;
using Drive.Entities;
using Drive.FrameworkExtensions;
using Drive.Utils;

namespace Drive.Controls
{
    public class MyRouteMenuTileContent : Control
    {
        /// <summary>
        /// Portrait sizes for the arrival value and unit; landscape scales both by 0.8, giving 57.6
        /// and 18.4.
        /// </summary>
        private const double TIME_OF_ARRIVAL_VALUE_PORTRAIT_LINEHEIGHT = 72;
        private const double TIME_OF_ARRIVAL_UNIT_PORTRAIT_LINEHEIGHT = 23;
        private const double LANDSCAPE_FONT_SIZE_MULTIPLIER = .8;

        private MyRouteMenuTileInfo pendingTileInfo;
        private bool isTemplateApplied;
        private bool pendingUpdate;

        private TextBlock timeToArrivalValueTextBlock;
        private TextBlock timeToArrivalUnitTextBlock;
        private TextBlock titleTextBlock;
        private TextBlock secondTitleTextBlock;
        private Grid contentContainer;

        /// <summary>
        /// The last requested orientation is kept so it can be applied once the template arrives.
        /// </summary>
        private bool isLandscape;
        /// <summary>
        /// Handle to the pending realignment, so a newer Update can cancel an older one that has
        /// not run yet.
        /// </summary>
        private Deferred adjustingDeferred;

        public MyRouteMenuTileContent()
        {
            Initialize();

            this.DefaultStyleKey = typeof(MyRouteMenuTileContent);
        }

        /// <summary>
        /// Before the template is applied this only stores the flag.
        /// </summary>
        public void UpdateOrientation(bool isLandscape)
        {
            this.isLandscape = isLandscape;

            if (isTemplateApplied)
            {
                var textSize = isLandscape ? TIME_OF_ARRIVAL_VALUE_PORTRAIT_LINEHEIGHT * LANDSCAPE_FONT_SIZE_MULTIPLIER : TIME_OF_ARRIVAL_VALUE_PORTRAIT_LINEHEIGHT;
                this.timeToArrivalValueTextBlock.FontSize = textSize;
                this.timeToArrivalValueTextBlock.LineHeight = textSize;

                var textSize2 = isLandscape ? TIME_OF_ARRIVAL_UNIT_PORTRAIT_LINEHEIGHT * LANDSCAPE_FONT_SIZE_MULTIPLIER : TIME_OF_ARRIVAL_UNIT_PORTRAIT_LINEHEIGHT;
                this.timeToArrivalUnitTextBlock.FontSize = textSize2;
                // The unit block takes the value's size as its line height, so both lines share
                // it. In portrait the unit uses font 23 with line height 72.
                this.timeToArrivalUnitTextBlock.LineHeight = textSize;

                // The titles are re-checked against the container width for the new layout before
                // the visual state switches.
                AdjustTexts();
                VisualStateManager.GoToState(this, isLandscape ? "Landscape" : "Portrait", false);
            }
        }

        /// <summary>
        /// The precedence of the checks matches the live tile. Here the first three cases and a
        /// Blocked route also set isError.
        /// </summary>
        public void Update(MyRouteMenuTileInfo tileInfo)
        {
            if (!isTemplateApplied)
            {
                pendingTileInfo = tileInfo;
                pendingUpdate = true;
                return;
            }
            bool isTimeVisible = true;

            bool isTrafficWarning = false;
            bool isError = false;

            GenericMeasure timeMeasure;

            if (!tileInfo.IsUserEnabled)
            {
                titleTextBlock.Text = StringResources.WP_Drive_MyCommute_LiveTile_deactivated;
                secondTitleTextBlock.Text = StringResources.WP_Drive_MyCommute_LiveTile_deactivated_1;
                isTimeVisible = false;
                isTrafficWarning = false;
                isError = true;
            }
            else if (!tileInfo.IsOnline)
            {
                titleTextBlock.Text = StringResources.WP_Drive_MyCommute_LiveTile_offline;
                secondTitleTextBlock.Text = StringResources.WP_Drive_MyCommute_LiveTile_offline_1;
                isTimeVisible = false;
                isTrafficWarning = false;
                isError = true;
            }
            else if (!tileInfo.GPSEnabled)
            {
                titleTextBlock.Text = StringResources.WP_Drive_MyCommute_LiveTile_disabled;
                secondTitleTextBlock.Text = StringResources.WP_Drive_MyCommute_Location_Off;
                isTimeVisible = false;
                isTrafficWarning = false;
                isError = true;
            }
            else if (tileInfo.EstimatedTime != TimeSpan.Zero)
            {
                // On a Blocked route the title and status lines are set, but the time value and
                // unit are not written in this branch.
                titleTextBlock.Text = tileInfo.DestinationName;
                if (tileInfo.Warning != WarningLevel.Blocked)
                {
                    timeMeasure = TimeHelper.GetReadableMeasure(tileInfo.EstimatedTime.TotalSeconds, true);
                    timeToArrivalValueTextBlock.Text = timeMeasure.Value;
                    timeToArrivalUnitTextBlock.Text = timeMeasure.Unit;

                    // Only WarningLevel.Regular raises a warning here. Blocked is handled as an
                    // error in the else branch.
                    isTrafficWarning = tileInfo.Warning == WarningLevel.Regular;
                    // With no timestamp the status line falls back to the offline_2 text.
                    secondTitleTextBlock.Text = tileInfo.TrafficUpdateTimestamp.HasValue ? string.Format(
                        "{0} {1:t}", StringResources.WP_Drive_MyCommute_LiveTile_timestamp,
                        tileInfo.TrafficUpdateTimestamp) :
                        StringResources.WP_Drive_MyCommute_LiveTile_offline_2;
                }
                else
                {
                    this.secondTitleTextBlock.Text = StringResources.WP_Drive_MyCommute_Status_blocked;
                    isError = true;
                }
            }
            else
            {
                // A zero estimate hides the time and marks a traffic warning without an error.
                titleTextBlock.Text = tileInfo.DestinationName;
                this.secondTitleTextBlock.Text = StringResources.WP_Drive_MyCommute_LiveTile_offline_2;
                isTimeVisible = false;
                isTrafficWarning = true;
            }

            if (adjustingDeferred != null)
            {
                // Cancelling first leaves at most one pending realignment, the one for the latest
                // texts.
                adjustingDeferred.Cancel();
            }
            // Realignment is handed to Deferred.Execute with a delay of 0 instead of running
            // inline. The handle is kept for cancellation.
            adjustingDeferred = Deferred.Execute(AdjustTexts, 0);

            string timeVisibilityState = isTimeVisible ? "TimeVisible" : "TimeCollapsed";
            // An error always forces NormalTraffic. A Blocked route gives Error with
            // NormalTraffic, and a zero estimate gives NoError with TrafficWarning.
            string trafficWarningState = !isError && isTrafficWarning ? "TrafficWarning" : "NormalTraffic";
            string errorState = isError ? "Error" : "NoError";
            VisualStateManager.GoToState(this, timeVisibilityState, false);
            VisualStateManager.GoToState(this, trafficWarningState, false);
            VisualStateManager.GoToState(this, errorState, false);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.timeToArrivalValueTextBlock = GetTemplateChild("TimeToArrivalValue") as TextBlock;
            this.timeToArrivalUnitTextBlock = GetTemplateChild("TimeToArrivalUnit") as TextBlock;
            // Title_1 is the first title line and Title_2 the second. Update and AdjustTexts use
            // all five parts without null checks.
            this.titleTextBlock = GetTemplateChild("Title_1") as TextBlock;
            this.secondTitleTextBlock = GetTemplateChild("Title_2") as TextBlock;
            this.contentContainer = GetTemplateChild("ContentContainer") as Grid;

            isTemplateApplied = true;

            if (pendingUpdate)
            {
                pendingUpdate = false;
                Update(pendingTileInfo);
                // Orientation is reapplied after the replayed update so that font sizes and the
                // Landscape or Portrait state use the stored flag.
                UpdateOrientation(isLandscape);
                pendingTileInfo = null;
            }
        }

        private void Initialize()
        {
            var tileInfo = new MyRouteMenuTileInfo()
            {
                TravelTime = TimeSpan.Zero,
                EstimatedTime = TimeSpan.Zero,
                Warning = WarningLevel.None,
                DestinationName = null,
                HasCommute = false,
                GPSEnabled = false,
                IsOnline = false,
                IsUserEnabled = true
            };

            Update(tileInfo);
        }

        private void AdjustTexts()
        {
            this.AlignTextBlock(this.titleTextBlock);
            this.AlignTextBlock(this.secondTitleTextBlock);
        }

        /// <summary>
        /// A zero container width means layout has not happened yet, so nothing can be compared.
        /// Removing before adding keeps exactly one SizeChanged subscription however often this
        /// runs.
        /// </summary>
        private void AlignTextBlock(TextBlock textBlock)
        {
            if ((this.contentContainer.ActualWidth) == 0)
            {
                //reattach event handler - it can be null if it has been fired once and it is unsubscribed
                this.contentContainer.SizeChanged -= OnContainerSizeChanged;
                this.contentContainer.SizeChanged += OnContainerSizeChanged;
                return;
            }
            //get me the desiredWidth
            textBlock.Visibility = String.IsNullOrEmpty(textBlock.Text) ? Visibility.Collapsed : Visibility.Visible;
            // Measuring with infinite width gives the text's unwrapped natural width. In a
            // 200-wide container, a 180-wide title is centred and a 250-wide one is left-aligned.
            textBlock.Measure(new Size(Double.PositiveInfinity, textBlock.ActualHeight));
            var shouldCenter = textBlock.DesiredSize.Width < this.contentContainer.ActualWidth;
            textBlock.TextAlignment = shouldCenter ? TextAlignment.Center : TextAlignment.Left;
            textBlock.HorizontalAlignment = shouldCenter ? HorizontalAlignment.Stretch : HorizontalAlignment.Left;
        }

        /// <summary>
        /// The handler fires once per subscription, and AlignTextBlock subscribes it again if the
        /// width is still zero.
        /// </summary>
        private void OnContainerSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.contentContainer.SizeChanged -= OnContainerSizeChanged; //unsubscribe the handler to avoid several AdjustTexts calls;
            AdjustTexts();
        }
    }
}

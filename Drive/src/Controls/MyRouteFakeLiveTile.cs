/*
 * Shows a commute summary in four named template text blocks: arrival time value and unit,
 * destination and last traffic update time. It also switches two visual state groups, one for time
 * visibility and one for traffic. Update can run before the template exists, so the latest tile
 * info is stored and replayed once OnApplyTemplate has found the text blocks. The constructor
 * calls Initialize before the template is applied, so a placeholder update is always queued and
 * shown first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Drive.Common.Assets.i18n;
using Drive.Common.Controls;
using Drive.Entities;
using Drive.Utils;
using Drive.FrameworkExtensions;

namespace Drive.Controls
{
    public class MyRouteFakeLiveTile : Control
    {
        /// <summary>
        /// Holds only the most recent info passed to Update before the template was applied; each
        /// earlier one is overwritten.
        /// </summary>
        private MyRouteMenuTileInfo pendingTileInfo;
        private bool isTemplateApplied;
        private bool pendingUpdate;

        private TextBlock timeToArrivalValueTextBlock;
        private TextBlock timeToArrivalUnitTextBlock;
        private TextBlock destinationTextBlock;
        private TextBlock updatedTimeTextBlock;

        public MyRouteFakeLiveTile()
        {
            // No template is applied yet, so this only queues the placeholder info for
            // OnApplyTemplate to replay.
            Initialize();

            this.DefaultStyleKey = typeof(MyRouteFakeLiveTile);
        }

        /// <summary>
        /// The cases are checked in a fixed order and the first match wins. For example, a tile
        /// that is both user-disabled and offline shows the deactivated text.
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

            // These reset the unit block's alignment and line height and hide the value block on
            // every call, so nothing from a previous state carries over into the branch chosen
            // below.
            this.timeToArrivalUnitTextBlock.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            this.timeToArrivalUnitTextBlock.LineHeight = this.timeToArrivalValueTextBlock.LineHeight;
            this.timeToArrivalValueTextBlock.Visibility = System.Windows.Visibility.Collapsed;
            this.timeToArrivalValueTextBlock.Text = String.Empty;

            bool isTrafficNormal;
            GenericMeasure timeMeasure;

            if (!tileInfo.IsUserEnabled)
            {
                this.timeToArrivalUnitTextBlock.Text = StringResources.WP_Drive_MyCommute_LiveTile_deactivated;
                this.destinationTextBlock.Text = StringResources.WP_Drive_MyCommute_LiveTile_deactivated_1;
                isTimeVisible = false;
                isTrafficNormal = false;
            }
            else if (!tileInfo.IsOnline)
            {
                this.timeToArrivalUnitTextBlock.Text = StringResources.WP_Drive_MyCommute_LiveTile_offline;
                this.destinationTextBlock.Text = StringResources.WP_Drive_MyCommute_LiveTile_offline_1;
                // Text-only states size the unit block's line height to its own font size,
                // replacing the value block's line height copied above.
                this.timeToArrivalUnitTextBlock.LineHeight = this.timeToArrivalUnitTextBlock.FontSize;
                isTimeVisible = false;
                isTrafficNormal = false;
            }
            else if (!tileInfo.GPSEnabled)
            {
                this.timeToArrivalUnitTextBlock.Text = StringResources.WP_Drive_MyCommute_LiveTile_disabled;
                this.destinationTextBlock.Text = StringResources.WP_Drive_MyCommute_Location_Off;
                this.timeToArrivalUnitTextBlock.LineHeight = this.timeToArrivalUnitTextBlock.FontSize;
                isTimeVisible = false;
                isTrafficNormal = false;
            }
            else if (tileInfo.EstimatedTime != TimeSpan.Zero)
            {
                if (tileInfo.Warning != WarningLevel.Blocked)
                {
                    // The estimate is passed in seconds and comes back as separate value and unit
                    // strings for the two text blocks.
                    timeMeasure = TimeHelper.GetReadableMeasure(tileInfo.EstimatedTime.TotalSeconds, true);
                    this.timeToArrivalValueTextBlock.Text = timeMeasure.Value;
                    this.timeToArrivalUnitTextBlock.Text = timeMeasure.Unit;
                    this.timeToArrivalUnitTextBlock.VerticalAlignment = VerticalAlignment.Bottom;
                    this.timeToArrivalValueTextBlock.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.timeToArrivalUnitTextBlock.Text = StringResources.WP_Drive_MyCommute_Status_blocked;
                    this.timeToArrivalUnitTextBlock.LineHeight = this.timeToArrivalUnitTextBlock.FontSize;
                }

                if (tileInfo.TrafficUpdateTimestamp.HasValue)
                {
                    // "{1:t}" formats the timestamp as a culture-dependent short time after the
                    // localized label.
                    this.updatedTimeTextBlock.Text = string.Format(
                        "{0} {1:t}",
                        StringResources.WP_Drive_MyCommute_LiveTile_timestamp,
                        tileInfo.TrafficUpdateTimestamp);
                }

                this.destinationTextBlock.Text = String.Format("{0} {1}", StringResources.WP_Drive_MyCommute_to, tileInfo.DestinationName);
                // Only WarningLevel.None counts as normal, so Blocked and any other level select
                // the TrafficWarning state.
                isTrafficNormal = tileInfo.Warning == WarningLevel.None;
            }
            else
            {
                // With a zero estimate the destination goes into the unit block and the traffic
                // state stays normal.
                this.timeToArrivalUnitTextBlock.Text = String.Format("{0} {1}", StringResources.WP_Drive_MyCommute_to, tileInfo.DestinationName);
                this.destinationTextBlock.Text = StringResources.WP_Drive_MyCommute_LiveTile_offline_2;
                this.timeToArrivalUnitTextBlock.LineHeight = this.timeToArrivalUnitTextBlock.FontSize;
                isTimeVisible = false;
                isTrafficNormal = true;
            }

            // These names must match visual states defined in the control's template.
            var timeVisibilityState = isTimeVisible ? "TimeVisible" : "TimeCollapsed";
            var trafficNormalityState = isTrafficNormal ? "NormalTraffic" : "TrafficWarning";

            VisualStateManager.GoToState(this, timeVisibilityState, false);
            VisualStateManager.GoToState(this, trafficNormalityState, false);
        }

        /// <summary>
        /// The template must supply these four named TextBlocks, because Update uses them without
        /// null checks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.timeToArrivalValueTextBlock = GetTemplateChild("TimeToArrivalValue") as TextBlock;
            this.timeToArrivalUnitTextBlock = GetTemplateChild("TimeToArrivalUnit") as TextBlock;
            this.destinationTextBlock = GetTemplateChild("Destination") as TextBlock;
            this.updatedTimeTextBlock = GetTemplateChild("UpdatedTime") as TextBlock;

            // The flag is set before the replay so that Update renders the info instead of
            // queueing it again.
            isTemplateApplied = true;

            if (pendingUpdate)
            {
                pendingUpdate = false;
                Update(pendingTileInfo);
                pendingTileInfo = null;
            }
        }

        private void Initialize()
        {
            // IsUserEnabled is true and IsOnline is false, so Update takes the offline branch. The
            // GPS check is never reached.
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
    }
}

/*
 * Draws the device's own position as a rotatable SVG icon on the map and keeps it in step with
 * position, map heading, pitch, zoom and GPS status. The constructor loads an SVG template whose
 * text contains the tokens PH_TRANSF and PH_COLOR. It then adds the icon to the map and listens
 * for GPS status changes. UpdateIcon computes a pitch factor, then scales, then icon size, then an
 * SVG transform string. It swaps the previous transform and color text in the template for the new
 * ones and pushes the SVG to the icon only when something changed. SetTrackingMode attaches or
 * detaches the position, pitch and heading handlers that drive UpdateIcon, and Terminate drops the
 * status subscription.
 */
using System;
using System.Device.Location;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Text;
using System.Windows.Media;
using Drive.Entities;
using Drive.FrameworkExtensions;
using Drive.Presenters.Controls.Interfaces;
using Drive.Services.Interfaces;
using Drive.Utils;
using Microsoft.Phone.Maps.Controls;
using Nokia.CALTATO;
using Size = Windows.Foundation.Size;
using Point = Windows.Foundation.Point;

namespace Drive.Presenters.Controls
{
    public class PositionIconPresenter : IPositionIconPresenter
    {
        /// <summary>
        /// Vertical squash used at full pitch; UpdateIcon blends from 1.0 at pitch 0 down to this
        /// value at pitch 62 and above.
        /// </summary>
        private const double PITCH_3D_FACTOR = 0.7;
        /// <summary>
        /// Below this zoom level the icon shrinks linearly, reaching half size
        /// (MAX_SHRINKAGE_FACTOR) at zoom 3 and shrinking further below that.
        /// </summary>
        private const double RESIZE_THRESHOLD_ZOOM_LEVEL = 7.7;
        /// <summary>
        /// Between this zoom and RESIZE_THRESHOLD_ZOOM_LEVEL the pitch squash is combined with the
        /// zoom shrink; at or below it pitch is ignored.
        /// </summary>
        private const double PITCH_CHANGE_THRESHOLD_ZOOM_LEVEL = 6.39;
        private const double MAX_SHRINKAGE_FACTOR = 0.5;

        /// <summary>
        /// Set by CalculateScales on every UpdateIcon and read by CalculateResizedMapIcon and
        /// GetNewTransformation, so they are only valid after CalculateScales has run.
        /// </summary>
        private double currentScaleX;
        private double currentScaleY;
        private double currentPitchFactor;

        private IRichMapPresenter mapPresenter;
        private IMapIcon mapIcon;
        /// <summary>
        /// Working copy of the SVG text; it always holds the last transform and color written into
        /// it, which is why those exact strings are kept in currentTransformation and currentColor.
        /// </summary>
        private StringBuilder svgSrcBuilder;
        private Size mapIconOriginalSize;
        /// <summary>
        /// Icon size after zoom shrinking; used only to place the rotation center and the offsets
        /// in the transform string.
        /// </summary>
        private Size currentMapIconSize;

        /// <summary>
        /// Color strings substituted for the color token; protected so a subclass can overwrite
        /// them after the base constructor has filled them.
        /// </summary>
        protected string hasGpsColorDay;
        protected string hasGpsColorNight;
        protected string noGpsColor;

        /// <summary>
        /// These start as the template tokens, so the first UpdateIcon replaces the tokens
        /// themselves; afterwards they hold the text currently in svgSrcBuilder, which the next
        /// Replace must find.
        /// </summary>
        private string currentTransformation = "PH_TRANSF";
        private string currentColor = "PH_COLOR";
        /// <summary>
        /// Last known position; stays null until a known coordinate arrives, and while null
        /// UpdateIcon skips the transform and the location update.
        /// </summary>
        private GeoCoordinate currentIconPosition = null;

        /// <summary>
        /// Fixed culture so numbers in the transform are written with a '.' decimal separator
        /// whatever the phone's culture is.
        /// </summary>
        private CultureInfo defaultCulture = new CultureInfo("en-GB");

        private readonly IPositioningService positioning;
        private readonly IMapSettingsService mapSettings;

        public PositionIconTrackingMode CurrentTrackingMode { get; private set; }

        /// <summary>
        /// When false, OnPositionChanged ignores position events; pitch, heading and status events
        /// still redraw the icon.
        /// </summary>
        public bool FollowPositionProviders { get; set; }

        public uint ZIndex
        {
            get { return mapIcon.ZIndex; }
            set { mapIcon.ZIndex = value; }
        }

        /// <summary>
        /// Picks icon size and SVG path per screen resolution, with WVGA and CHAKRA sharing one
        /// set, and ends by setting the initial visibility from whether positioning is enabled.
        /// </summary>
        public PositionIconPresenter(IRichMapPresenter mapPresenter)
        {
            this.mapPresenter = mapPresenter;
            this.CurrentTrackingMode = PositionIconTrackingMode.NotTracking;
            this.positioning = ApplicationContext.Services.Positioning;
            this.mapSettings = ApplicationContext.Services.MapSettings;

            double resizeFactor;
            string iconPath;

            switch (ScreenResolutionHelper.CurrentResolution)
            {
                case ScreenResolution.HD1080p:
                    resizeFactor = AppResources.Get<double>("UI_PositionIcon_Size_1080p");
                    iconPath = AppResources.Get<string>("UI_PositionIcon_Path_1080p");
                    break;

                case ScreenResolution.WVGA:
                case ScreenResolution.CHAKRA:
                    resizeFactor = AppResources.Get<double>("UI_PositionIcon_Size_WVGA");
                    iconPath = AppResources.Get<string>("UI_PositionIcon_Path_WVGA");
                    break;

                default:
                    resizeFactor = AppResources.Get<double>("UI_PositionIcon_Size");
                    iconPath = AppResources.Get<string>("UI_PositionIcon_Path");
                    break;
            }

            // The one resource value is used as both width and height, so the icon is square.
            this.mapIconOriginalSize = new Size(resizeFactor, resizeFactor);

            this.mapIcon = MapIcon.CreateMapIcon();
            this.mapIcon.IconSize = this.mapIconOriginalSize;
            // Anchoring at the center puts the map location under the middle of the icon; a size
            // of 48 gives an anchor of (24, 24).
            this.mapIcon.AnchorPoint = new Point(mapIconOriginalSize.Width / 2.0, mapIconOriginalSize.Height / 2.0);
            this.mapIcon.ZIndex = (uint)AppResources.Get<int>("UI_ZIndex_PositionIcon");

            // The resource is read once; every later change edits this in-memory copy.
            this.svgSrcBuilder = LoadSvg(iconPath);

            mapPresenter.AddIcon(this.mapIcon);

            this.hasGpsColorDay = AppResources.Get<Color>("UI_PositionArrow_Day_Color").GetRGBString();
            this.hasGpsColorNight = AppResources.Get<Color>("UI_PositionArrow_Night_Color").GetRGBString();
            this.noGpsColor = AppResources.Get<Color>("UI_PositionArrow_NoGPS_Color").GetRGBString();

            // This subscription is removed only by Terminate.
            this.positioning.StatusChanged += this.OnGPSStatusChanged;

            this.RefreshIconVisibility();
        }

        /// <summary>
        /// Removes and re-adds the same icon object, which keeps its SVG, location and ZIndex.
        /// </summary>
        public void ReattachMapIcon()
        {
            this.mapPresenter.RemoveIcon(this.mapIcon);
            this.mapPresenter.AddIcon(this.mapIcon);
        }

        public void Terminate()
        {
            // Detaching the tracking handlers before the status handler leaves no handler of this
            // instance attached.
            SetTrackingMode(PositionIconTrackingMode.NotTracking);
            this.positioning.StatusChanged -= this.OnGPSStatusChanged;
        }

        /// <summary>
        /// When switching from one tracking mode to another, StopTracking runs first so
        /// StartTracking does not attach the same handlers twice; NotTracking always calls
        /// StopTracking, even when already not tracking.
        /// </summary>
        public void SetTrackingMode(PositionIconTrackingMode newTrackingMode)
        {
            if (newTrackingMode == PositionIconTrackingMode.NotTracking)
            {
                this.StopTracking();
            }
            else
            {
                if (this.CurrentTrackingMode != PositionIconTrackingMode.NotTracking)
                {
                    this.StopTracking();
                }

                this.StartTracking();
            }

            this.CurrentTrackingMode = newTrackingMode;
        }

        public void UpdateIcon(GeoCoordinate position = null)
        {
            bool hasChanged = false;

            // A null or unknown position means a redraw for a map or status change, using the last
            // stored position.
            if ((position == null) || position.IsUnknown)
            {
                position = this.currentIconPosition;
            }
            else
            {
                this.currentIconPosition = position;
            }

            // Pitch 0 gives 1.0, pitch 31 gives 0.7 + 31/62 × 0.3 = 0.85, and pitch 62 or more
            // gives 0.7.
            this.currentPitchFactor = mapPresenter.Pitch >= 62 ? PITCH_3D_FACTOR : PITCH_3D_FACTOR + (62 - mapPresenter.Pitch) / 62 * (1 - PITCH_3D_FACTOR);

            // Order matters: CalculateResizedMapIcon reads currentScaleX set here, and
            // GetNewTransformation reads the results of both.
            this.CalculateScales();
            this.CalculateResizedMapIcon();

            // While no position has ever been known, only the color can change and the transform
            // token stays in the SVG.
            if (position != null)
            {
                string newTransform = this.GetNewTransformation();
                if (newTransform != this.currentTransformation)
                {
                    // StringBuilder.Replace swaps every occurrence of the previous transform text
                    // for the new one.
                    this.svgSrcBuilder.Replace(this.currentTransformation, newTransform);
                    this.currentTransformation = newTransform;
                    hasChanged = true;
                }

                mapIcon.Location = position.ToNMAACoordinates();
            }

            bool tunnelState = this.positioning.PositionWithinTunnel;
            // noGpsColor is used when GPS is not ready or the position is inside a tunnel;
            // otherwise the day or night color from map settings.
            string currentColor = !this.positioning.GpsReady || tunnelState? this.noGpsColor : HasGpsColor();
            if (currentColor != this.currentColor)
            {
                this.svgSrcBuilder.Replace(this.currentColor, currentColor);
                this.currentColor = currentColor;
                hasChanged = true;
            }

            // The SVG is reassigned only when its text changed, so updates that move only the
            // location do not resend it.
            if (hasChanged)
            {
                mapIcon.Svg = svgSrcBuilder.ToString();
            }
        }

        private void RefreshIconVisibility()
        {
            mapIcon.Visible = this.positioning.Enabled;
        }

        protected virtual void StartTracking()
        {
            // Draws once with the current position before subscribing, so the icon is placed even
            // if no position event follows.
            this.UpdateIcon(this.positioning.Position);

            this.mapPresenter.PitchChanged += this.OnMapPitchChanged;
            this.mapPresenter.HeadingChanged += this.OnMapHeadingChanged;

            this.positioning.PositionChanged += this.OnPositionChanged;
        }

        protected virtual void StopTracking()
        {
            this.mapPresenter.PitchChanged -= this.OnMapPitchChanged;
            this.mapPresenter.HeadingChanged -= this.OnMapHeadingChanged;

            this.positioning.PositionChanged -= this.OnPositionChanged;
        }

        private void OnMapPitchChanged(object sender, MapPitchChangedEventArgs e)
        {
            this.UpdateIcon();
        }

        private void OnMapHeadingChanged(object sender, MapHeadingChangedEventArgs e)
        {
            this.UpdateIcon();
        }

        private void OnPositionChanged(object sender, EventArgs<GeoCoordinate> e)
        {
            if (this.FollowPositionProviders)
            {
                Action action = () => this.UpdateIcon(e.Value);
                action.Execute();
            }
        }

        /// <summary>
        /// Shows or hides the icon to match positioning.Enabled, and redraws only when enabled,
        /// which also refreshes the GPS color.
        /// </summary>
        private void OnGPSStatusChanged(object sender, EventArgs e)
        {
            this.RefreshIconVisibility();
            if (this.positioning.Enabled)
            {
                this.UpdateIcon();
            }
        }

        /// <summary>
        /// Reads the whole resource at a relative URI into a StringBuilder so the tokens can be
        /// replaced in place.
        /// </summary>
        private StringBuilder LoadSvg(string path)
        {
            Stream stream = Application.GetResourceStream(new Uri(path, UriKind.Relative)).Stream;
            string svgText = new StreamReader(stream).ReadToEnd();

            return new StringBuilder(svgText);
        }

        /// <summary>
        /// Below the resize zoom both sides are multiplied by currentScaleX, so an original 40 at
        /// scale 0.5 gives 20×20; at or above it the original size is kept, and pitch never affects
        /// size.
        /// </summary>
        private void CalculateResizedMapIcon()
        {
            Size newIconSize = this.mapIconOriginalSize;
            if (this.mapPresenter.ZoomLevel < RESIZE_THRESHOLD_ZOOM_LEVEL)
            {
                newIconSize.Width = this.mapIconOriginalSize.Width * this.currentScaleX;
                newIconSize.Height = this.mapIconOriginalSize.Height * this.currentScaleX;
            }

            this.currentMapIconSize = newIconSize;
        }

        private string GetNewTransformation()
        {
            Point center = new Point
                            {
                                X = this.currentMapIconSize.Width/2, 
                                Y = this.currentMapIconSize.Height/2
                            };

            // A NaN course is written back as 0 on the stored position object, so the icon is
            // drawn with course 0.
            if (double.IsNaN(this.currentIconPosition.Course))
            {
                currentIconPosition.Course = 0d;
            }

            // Subtracting the map heading makes the angle relative to the rotated map; course 90
            // with heading 30 gives a rotation of 60.
            double gpsAngle = this.currentIconPosition.Course - this.mapPresenter.Heading;
            double transTo3DX;
            double transTo3DY;

            bool shouldAdjustPitch = this.mapPresenter.Pitch > 0;

            //calculate icon center on 3D perspective
            double newCenterX = center.X;
            // When pitched, the rotation center's Y follows the vertical scale; center Y 10 with
            // scaleY 0.425 gives 4.25.
            double newCenterY = center.Y*(shouldAdjustPitch ? this.currentScaleY : 1);

            // Example: original 40×40 at scaleX 0.5 gives size 20×20 and center (10, 10), so X is
            // translated by (40 − 20)/2 = 10; with pitch factor 0.85, scaleY is 0.425, newCenterY
            // is 4.25 and Y is translated by 10 − 4.25 = 5.75.
            if (this.mapPresenter.ZoomLevel < RESIZE_THRESHOLD_ZOOM_LEVEL)
            {
                double oldWidth = this.mapIconOriginalSize.Width - this.currentMapIconSize.Width;
                double oldHeight = this.mapIconOriginalSize.Height - this.currentMapIconSize.Height;

                transTo3DX = oldWidth/2;
                transTo3DY = shouldAdjustPitch ? center.Y - newCenterY : oldHeight/2;
            }
            else
            {
                // At normal zoom there is no horizontal offset; the vertical offset only
                // compensates for the pitch squash.
                transTo3DX = 0;
                transTo3DY = shouldAdjustPitch ? center.Y - newCenterY : 0;
            }

            string newTransform = string.Format(defaultCulture,
                                          "translate({0} {1}) rotate({2} {3} {4}) scale({5} {6})",
                                          transTo3DX,
                                          transTo3DY,
                                          gpsAngle,
                                          center.X,
                                          newCenterY,
                                          this.currentScaleX,
                                          this.currentScaleY);
            return newTransform;
        }

        /// <summary>
        /// At zoom 7.7 or above, scaleX is 1 and scaleY is the pitch factor when pitched; below it
        /// scaleX = 1 − 0.5 × (7.7 − zoom) / 4.7, so zoom 5.35 gives 0.75, zoom 3 gives 0.5 and
        /// zoom 1 gives about 0.29, with no lower clamp.
        /// </summary>
        private void CalculateScales()
        {
            double scaleFactorX = 1.0;
            double scaleFactorY = this.mapPresenter.Pitch > 0 ? this.currentPitchFactor : 1.0;

            if (this.mapPresenter.ZoomLevel < RESIZE_THRESHOLD_ZOOM_LEVEL)
            {
                scaleFactorX =
                    1 - MAX_SHRINKAGE_FACTOR*(RESIZE_THRESHOLD_ZOOM_LEVEL - this.mapPresenter.ZoomLevel)/
                    (RESIZE_THRESHOLD_ZOOM_LEVEL - 3.0d);

                // Above zoom 6.39 a pitched map multiplies the shrink by the pitch factor (0.75 ×
                // 0.85 ≈ 0.64); at 6.39 or lower scaleY equals scaleX.
                scaleFactorY = this.mapPresenter.Pitch != 0 && this.mapPresenter.ZoomLevel > PITCH_CHANGE_THRESHOLD_ZOOM_LEVEL
                                   ? this.currentPitchFactor*scaleFactorX
                                   : scaleFactorX;
            }

            this.currentScaleX = scaleFactorX;
            this.currentScaleY = scaleFactorY;
        }

        private string HasGpsColor()
        {
            // The night color is used whenever map settings are not in day mode.
            if (!this.mapSettings.DayMode)
            {
                return this.hasGpsColorNight;
            }
            else
            {
                return this.hasGpsColorDay;
            }
        }

    }
}

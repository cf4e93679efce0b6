/*
 * Supplies the LiveSight detail texture for the car marker. A BubbleMarker gets an ArItemDetail
 * control showing its title and the distance from the current position, rendered at 0.85 opacity,
 * while other markers use the base texture. Once such a texture is requested, position changes
 * update the distance and redraw it, until the texture is removed and the handler is unsubscribed.
 */
using System;
using System.Device.Location;

using CydeNo.OneWorld;
using System.Windows;

namespace Drive.Pages
{
    using Drive.Controls;
    using Drive.FrameworkExtensions;
    using Drive.Services.Interfaces;

    public class CarLsTextureProvider : LiveSightTextureProvider
    {
        private const float DetailTextureOpacity = 0.85f;

        private readonly ISimplePositioningService _positioning;
        private ArItemDetail _carMarkerControl;
        private IMarker _carMarker;
        private GeoCoordinate _lastLocation;

        public CarLsTextureProvider()
            : base()
        {
            this._positioning = ApplicationContext.Services.SensorsPositionService;
            this._carMarkerControl = new ArItemDetail();
        }

        protected override Texture GetDetailTexture(IMarker marker)
        {
            var bubbleMarker = marker as BubbleMarker;
            if (bubbleMarker != null)
            {
                this._carMarker = bubbleMarker;
                this._lastLocation = this._positioning.Position;
                this._positioning.PositionChanged += this.OnPositionChanged;

                // Without a known fix, the distance is left as it was; the title and texture are
                // still produced.
                if (this._lastLocation != null && !this._lastLocation.IsUnknown)
                {
                    var distance = _lastLocation.GetDistanceTo(_carMarker.Location);

                    this._carMarkerControl.Distance = Converters.DistanceConverter.ConvertDistance(distance);
                }
                this._carMarkerControl.Title = bubbleMarker.Title;
                return this.CreateFrameworkElementTexture(this._carMarkerControl, DetailTextureOpacity);
            }

            return base.GetDetailTexture(marker);
        }

        private void OnPositionChanged(object sender, EventArgs<GeoCoordinate> e)
        {
            // GetDistanceTo gives meters, so the texture is redrawn only after the device has
            // moved more than 10 m from the last applied fix, or when no known fix has been
            // applied yet; unknown fixes never update it.
            if (e.Value != null && 
                !e.Value.IsUnknown &&
                (this._lastLocation == null || this._lastLocation.IsUnknown ||
                 this._lastLocation.GetDistanceTo(e.Value) > 10d))
            {
                var distance = e.Value.GetDistanceTo(_carMarker.Location);

                this._carMarkerControl.Distance = Converters.DistanceConverter.ConvertDistance(distance);
                this._lastLocation = e.Value;
                this.UpdateDetailsTexture(this._carMarker);
            }
        }

        protected override void OnDetailTextureRemoved(IMarker marker)
        {
            this._positioning.PositionChanged -= this.OnPositionChanged;
        }

    }
}

/*
 * Position icon contract: reattach the map icon, set its tracking mode, toggle following position
 * providers, move it to a GeoCoordinate and terminate.
 */
using System.Device.Location;
using Drive.Entities;
using Drive.Services.PositionProviders;

namespace Drive.Presenters.Controls.Interfaces
{
    public interface IPositionIconPresenter
    {
        void ReattachMapIcon();
        void SetTrackingMode(PositionIconTrackingMode newTrackingMode);

        bool FollowPositionProviders { get; set; }

        void UpdateIcon(GeoCoordinate position);

        void Terminate();
    }
}

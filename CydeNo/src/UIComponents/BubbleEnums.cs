/*
 * Declares one place-result handler delegate and two-state enums whose zero defaults are Open and
 * Icon.
 */
using CydeNo.Extensions;
using CydeNo.Services;
using CydeNo.Services.Entities.Place;
using System.Device.Location;

namespace CydeNo.UIComponents
{
    public delegate void PlaceSearchResultEventHandler(object sender, PlaceSearchResultEventArgs e);

    public enum OpenState { Open, Closed }
    public enum PointState { Icon, Bubble }
}

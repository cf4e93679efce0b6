/*
 * Orientation picker contract: the caller marks the current MapOrientation and the page reports a
 * choice through ItemClick with the value wrapped in EventArgs.
 */
using Drive.FrameworkExtensions;

namespace Drive.Pages.MapOptions.Interfaces
{
    public interface IMapOrientationsPage
    {
        void SetMapOrientation(MapOrientation orientation);
        event System.EventHandler<EventArgs<MapOrientation>> ItemClick;
    }

    /// <summary>
    /// Explicit values 0, 1 and 2.
    /// </summary>
    public enum MapOrientation { TrackUp3D = 0, TrackUp2D = 1, NorthUp2D = 2 }
}

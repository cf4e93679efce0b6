/*
 * Carries the map object hit by a tap, together with the gesture source, event and position
 * inherited from the gesture arguments.
 */
using System.Windows;
using CydeNo.OneWorld.Entities;

namespace CydeNo.OneWorld
{
    public class MapObjectTappedEventArgs : MapGestureEventArgs
    {
        public MapObjectTappedEventArgs(
            object originalSource,
            object originalEvent,
            Point position,
            IMapObject mapObject)
            : base(originalSource, originalEvent, position)
        {
            MapObject = mapObject;
        }

        /// <summary>
        /// Leaves source and event null and the position at the default point, for raising it
        /// without a gesture.
        /// </summary>
        public MapObjectTappedEventArgs(IMapObject mapObject)
            : this(null, null, default(Point), mapObject)
        {
        }

        public IMapObject MapObject { get; set; }

        internal MapObjectTapOrigin TapOrigin { get; set; }
    }
}

using System.Windows;
using CydeNo.OneWorld.Entities;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Defines an object to encapsulate information regarding gesture events; for example, Tap event.
    /// </summary>
    public class MapGestureEventArgs : MapHandledEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the MapGestureEventArgs class.
        /// </summary>
        /// <param name="originalSource">The original gesture source.</param>
        public MapGestureEventArgs(object originalSource)
            : this(originalSource, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the MapGestureEventArgs class.
        /// </summary>
        /// <param name="originalSource">The original gesture source.</param>
        /// <param name="originalEvent">The original gesture event.</param>
        public MapGestureEventArgs(object originalSource, object originalEvent)
            : this(originalSource, originalEvent, new Point())
        {
        }

        /// <summary>
        /// Initializes a new instance of the MapGestureEventArgs class.
        /// </summary>
        /// <param name="originalSource">The original gesture source.</param>
        /// <param name="originalEvent">The original gesture event.</param>
        /// <param name="position">The position.</param>
        public MapGestureEventArgs(object originalSource, object originalEvent, Point position)
        {
            // Both sources may be null; the two shorter constructors pass null for the event.
            OriginalSource = originalSource;
            OriginalEvent = originalEvent;
            // Constructors that take no position pass the origin (0,0), which cannot be told apart
            // from a real tap at that point.
            Position = position;
        }

        /// <summary>
        /// Gets the original gesture source.
        /// </summary>
        public object OriginalSource { get; private set; }

        /// <summary>
        /// Gets the original gesture event.
        /// </summary>
        public object OriginalEvent { get; private set; }

        /// <summary>
        /// Gets or sets the tap position.
        /// </summary>
        public Point Position { get; set; }
    }
}

using System;
using Nokia.CALTATO;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Represents Route Map extension
    /// </summary>
    public class Route : IMapObject
    {
        /// <summary>
        /// Raised when the route is tapped
        /// </summary>
        public event EventHandler<MapHandledEventArgs> Tap;

        /// <summary>
        /// Raised when the route IsVisible property is changed
        /// </summary>
        public event EventHandler<bool> IsVisibleChanged;

        /// <summary>
        /// ZIndex setting is not supported for Route.
        /// ZIndex of all the routes is dependent on the parent layer and their position inside the layer.
        /// </summary>
        public int ZIndex { get; set; }

        /// <summary>
        /// Gets or sets whether this route is visible
        /// </summary>
        public bool IsVisible
        {
            // A route with no MapRoute reports hidden and ignores visibility changes.
            get { return MapRoute != null && MapRoute.Visible; }
            set {
                if (MapRoute == null || MapRoute.Visible == value)
                {
                    return;
                }

                
                MapRoute.Visible = value;
                // IsVisibleChanged is raised only when the visibility really changes.
                if (IsVisibleChanged != null)
                {
                    IsVisibleChanged(this, value);
                }                
            }
        }

        internal Nokia.CALTATO.IMapRoute MapRoute { get; set; }

        /// <summary>
        /// Always false, so a route never equals any map object, itself included.
        /// </summary>
        public bool Equals(IMapObject other)
        {
            return false;
        }

        /// <summary>
        /// The args are returned so the caller can see whether a handler marked the tap handled.
        /// </summary>
        internal virtual MapHandledEventArgs RaiseTapped()
        {
            var tappedHandler = Tap;
            var args = new MapHandledEventArgs();

            if (tappedHandler != null)
            {
                tappedHandler(this, args);
            }
            return args;
        }        
    }
}

namespace CydeNo.OneWorld
{
    using System;
    using Nokia.CALTATO;

    /// <summary>
    /// Used to encapsulate the Map Object viewport visibility change.
    /// </summary>
    internal class MapObjectIsVisibleChangedEventArgs
    {
        /// <summary>
        /// Does not derive from EventArgs; it only pairs a map object with its user object, and
        /// both are fixed at construction.
        /// </summary>
        internal MapObjectIsVisibleChangedEventArgs(IMapObject mapObject, IMapUserObject nmaaObject)
        {
            this.MapObject = mapObject;
            this.NmaaObject = nmaaObject;
        }

        /// <summary>
        /// Map object data.
        /// </summary>
        internal IMapObject MapObject
        {
            get;
            private set;
        }

        /// <summary>
        /// MapObject data holder.
        /// </summary>
        internal IMapUserObject NmaaObject
        {
            get;
            private set;
        }
    }
}

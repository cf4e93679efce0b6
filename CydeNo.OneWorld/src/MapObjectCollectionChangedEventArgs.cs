/*
 * Event data listing the map objects added and removed in one collection change. Both lists are
 * stored exactly as passed.
 */
using System;
using System.Collections.Generic;

namespace CydeNo.OneWorld
{
    public class MapObjectCollectionChangedEventArgs : EventArgs
    {
        public MapObjectCollectionChangedEventArgs(IList<IMapObject> addedMarkers, IList<IMapObject> removedMarkers)
        {
            AddedMarkers = addedMarkers;
            RemovedMarkers = removedMarkers;
        }

        public IList<IMapObject> AddedMarkers { get; private set; }
        public IList<IMapObject> RemovedMarkers { get; private set; }
    }
}

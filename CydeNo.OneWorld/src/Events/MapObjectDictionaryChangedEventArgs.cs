namespace CydeNo.OneWorld.Events
{
    using System;
    using System.Collections.Generic;
    using Nokia.CALTATO;

    /// <summary>
    /// Used to encapsulate TKey or TValue change associated with a MapObjectDictionary.
    /// </summary>
    internal class MapObjectDictionaryChangedEventArgs<TKey, TValue> : EventArgs
        where TKey : CydeNo.OneWorld.IMapObject
        where TValue : IMapUserObject
    {
        /// <summary>
        /// Initializes a new instance of the MapObjectDictionaryChangedEventArgs class.
        /// </summary>
        /// <param name="addedMapObjects">The Key or Value object to add.</param>
        /// <param name="removedMapObjects">The Key or Value object to remove.</param>
        public MapObjectDictionaryChangedEventArgs(IDictionary<TKey, TValue> addedMapObjects, IDictionary<TKey, TValue> removedMapObjects)
        {
            // Either side may be null. MapObjectDictionary fills exactly one, so handlers must
            // check both. These dictionaries are copies of the entries that changed, not the live
            // store.
            this.AddedMapObjects = addedMapObjects;
            this.RemovedMapObjects = removedMapObjects;
        }

        /// <summary>
        /// The Key or Value object that is to add.
        /// </summary>
        public IDictionary<TKey, TValue> AddedMapObjects
        {
            get;
            private set;
        }

        /// <summary>
        /// The Key or Value object that is to remove.
        /// </summary>
        public IDictionary<TKey, TValue> RemovedMapObjects
        {
            get;
            private set;
        }
    }
}

using CydeNo.OneWorld.Entities;
using CydeNo.OneWorld.Events;
using Nokia.CALTATO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Device.Location;

namespace CydeNo.OneWorld
{
    /// <summary>
	/// Collection of map objects to be added to a map.
	/// </summary>
    public class MapObjectCollection : ICollection<IMapObject>, IEquatable<ICollection<IMapObject>>
    {
        /// <summary>
        /// Synchronization lock.
        /// </summary>
        private readonly object thisLock = new object();

        /// <summary>
        /// Maps <see cref="IMapObject"/> instances to <see cref="IMapUserObject"/> instances to be shown on NMAA Map.
        /// </summary>
        private readonly MapObjectDictionary<IMapObject, IMapUserObject> mapObjects;

        /// <summary>
        /// Holds cleaners for <see cref="IMapObject"/> instances that were added to this collection, to be invoked on events reset 
        /// and removal from the collection.
        /// </summary>
        private readonly Dictionary<IMapObject, InternalEventCleaner> mapObjectsCleaner;

        /// <summary>
        /// Occurs when the map objects collection has changed.
        /// </summary>
        internal event MapObjectDictionaryChangedEventHandler<IMapObject, IMapUserObject> Changed;
        
        /// <summary>
        /// Occurs when the is visible state of underlying map object has changed.
        /// </summary>
        internal event EventHandler<MapObjectIsVisibleChangedEventArgs> InternalMapObjectIsVisibleChanged = delegate{};

        /// <summary>
        /// A list of all map icons.
        /// </summary>
        /// <value><see cref="IList{IMapUserObject}"/></value>
        public IList<IMapUserObject> MapIcons
        {
            // Returns a snapshot list, so later adds or removes do not change a list already
            // handed out.
            get { return this.mapObjects.Values.ToList(); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MapObjectCollection"/> class.
        /// </summary>
        public MapObjectCollection()
        {
            this.mapObjects = new MapObjectDictionary<IMapObject, IMapUserObject>();
            this.mapObjectsCleaner = new Dictionary<IMapObject, InternalEventCleaner>();
        }

        #region ICollection<IMapObject> Members

        /// <summary>
        /// Gets the number of elements contained in the collection.
        /// </summary>
        /// <returns>The number of elements contained in the collection.</returns>
        public int Count
        {
            get
            {
                return this.mapObjects.Count;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the collection is read-only.
        /// </summary>
        /// <returns>True if the collection is read-only; otherwise, false.</returns>
        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets or sets the element at the specified index.
        /// </summary>
        /// <param name="index">
        /// The zero-based index of the element.
        /// </param>
        /// <returns>
        /// The element at the specified index.
        /// </returns>
        public IMapObject this[int index]
        {
            get
            {
                // Index order is whatever order the map object dictionary keeps.
                return this.mapObjects[index];
            }
            set
            {
                // Copies the new object's properties onto the existing one rather than replacing
                // it, so the native icon and its handlers stay attached.
                Update(this.mapObjects[index], value);
            }
        }

        /// <summary>
        /// Gets an instance of <see cref="IMapUserObject"/> corresponding to the specified
        /// map object.
        /// </summary>
        /// <param name="data">
        /// User data stored in a map object at the time this collection was created.
        /// </param>
        /// <returns>
        /// An instance of <see cref="IMapUserObject"/>.
        /// </returns>
        public IMapUserObject GetMapIcon(IMapObject data)
        {
            if (data == null)
                return null;

            return this.mapObjects.GetMapIcon(data);
        }

        /// <summary>
        /// Gets an instance of <see cref="IMapObject"/> corresponding to the specified
        /// <see cref="IMapUserObject"/> from NMAA.
        /// </summary>
        /// <param name="userObject">User Object instance retrieved from a map object at
        /// the time this collection was created.
        /// </param>
        /// <returns>
        /// An instance of <see cref="IMapObject"/>.
        /// </returns>
        public IMapObject GetMapObjectData(IMapUserObject userObject)
        {
            // A null userObject yields null instead of a lookup.
            if (this.mapObjects == null || userObject == null)
                return null;

            return this.mapObjects.GetMapObjectData(userObject);
        }

        /// <summary>
        /// Adds a map object to the end of the collection.
        /// </summary>
        /// <param name="mapObject">The object to add to the collection.</param>
        public void Add(IMapObject mapObject)
        {
            // Null means the object was already present, so no Changed event is raised for it.
            IMapUserObject addedMapIcon = InternalAdd(mapObject);
            if (addedMapIcon == null)
                return;

            var addedMapObjects = new Dictionary<IMapObject, IMapUserObject>();
            addedMapObjects[mapObject] = addedMapIcon;

            RaiseMapObjectsAdded(addedMapObjects);
        }

        /// <summary>
        /// Adds multiple objects to the end of the collection.
        /// </summary>
        /// <param name="collection">The collection to add to the collection.</param>
        public void AddRange(IEnumerable<IMapObject> collection)
        {
            if (collection == null)
                throw new ArgumentException("Collection is null", "collection");
            // Materializes the input once so a lazy sequence is not enumerated twice.
            var theCollection = collection as IList<IMapObject> ?? collection.ToList();
            if(!theCollection.Any())
                return;

            var addedMapObjects = new Dictionary<IMapObject, IMapUserObject>();

            // Duplicates, both already present and repeated in the input, are skipped; an
            // unsupported type throws partway, leaving earlier items added but unannounced.
            foreach (var mapObject in theCollection)
            {
                IMapUserObject addedMapIcon = InternalAdd(mapObject);
                if (addedMapIcon != null)
                    addedMapObjects[mapObject] = addedMapIcon;
            }

            // One Changed event covers the whole batch; nothing is raised when every item was
            // already present.
            if (addedMapObjects.Any())
                RaiseMapObjectsAdded(addedMapObjects);
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the collection.
        /// </summary>
        /// <param name="marker">The object to remove from the collection</param>
        /// <returns>True if the object is successfully removed; otherwise, false.</returns>
        public bool Remove(IMapObject marker)
        {
            // Unlike RemoveRange, a single null marker is rejected with ArgumentNullException.
            if (marker == null)
                throw new ArgumentNullException("marker", "key is null");

            IMapUserObject removedMapIcon = InternalRemove(marker);
            if (removedMapIcon != null)
            {
                var removedMapObjects = new Dictionary<IMapObject, IMapUserObject>();
                removedMapObjects[marker] = removedMapIcon;
                RaiseMapObjectsRemoved(removedMapObjects); 
                    
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes multiple object from the collection.
        /// </summary>
        /// <param name="collection">The collection to remove from the collection</param>
        public void RemoveRange(IEnumerable<IMapObject> collection)
        {
            if (collection == null)
                throw new ArgumentException("Collection is null", "collection");
            var theCollection = collection as IList<IMapObject> ?? collection.ToList();
            if (!theCollection.Any()) 
                return;

            var removedMapObjects = new Dictionary<IMapObject, IMapUserObject>();

            // Objects not in the collection are skipped without error.
            foreach (var mapObject in theCollection)
            {
                IMapUserObject removedMapIcon = InternalRemove(mapObject);
                if (removedMapIcon != null)
                    removedMapObjects[mapObject] = removedMapIcon;
            }
            
            if (removedMapObjects.Any())
                RaiseMapObjectsRemoved(removedMapObjects); 

        }

        /// <summary>
        /// Removes all items from the collection.
        /// </summary>
        public void Clear()
        {
            IDictionary<IMapObject, IMapUserObject> removedMapObjects;
            lock (this.thisLock)
            {
                // Copies the contents under the lock so the event can be raised after releasing
                // it, keeping handlers outside the lock.
                removedMapObjects = new Dictionary<IMapObject, IMapUserObject>(this.mapObjects);

                this.mapObjects.Clear();

                foreach (var item in this.mapObjectsCleaner)
                {
                    // Runs each object's cleaner chain to unhook every handler attached when it
                    // was added.
                    item.Value.EventsChain();
                }
                this.mapObjectsCleaner.Clear();
            } 
            
            if (removedMapObjects.Any())
                RaiseMapObjectsRemoved(removedMapObjects); 

        }

        /// <summary>
        /// Determines whether the collection contains a specific value.
        /// </summary>
        /// <param name="marker">The object to locate in the collection</param>
        /// <returns>True if item is found in the collection; otherwise, false.</returns>
        public bool Contains(IMapObject marker)
        {
            return this.mapObjects.ContainsKey(marker) ;
        }

        /// <summary>
        /// Copies the elements of the collection to an Array, starting at a particular Array index.
        /// </summary>
        /// <param name="array">The one-dimensional Array that is the destination of the elements copied from the collection.</param>
        /// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
        public void CopyTo(IMapObject[] array, int arrayIndex)
        {
            // A null array or negative index copies nothing instead of throwing, and copying stops
            // silently once the array is full.
            if (array == null || arrayIndex < 0)
                return;

            foreach (var mapObject in this)
            {
                if (arrayIndex >= array.Length)
                    return;
                array[arrayIndex++] = mapObject;
            }
        }

        /// <summary>
        /// Replace map object in MapObjectsCollection. 
        /// </summary>
        /// <param name="oldMarker">old map object in MapObjectsCollection</param>
        /// <param name="newData">new map object</param>
        public void Update(IMapObject oldMarker, IMapObject newData)
        {
            // Same reference, or either side null, is a no-op.
            if (oldMarker == null || newData == null || oldMarker == newData) return;

            lock (this.thisLock)
            {
                // Applies only when oldMarker is present and newData is not already in the
                // collection; otherwise nothing changes.
                if (this.mapObjects.ContainsKey(oldMarker) && !this.mapObjects.ContainsKey(newData))
                {
                    // Uses oldMarker's runtime type, so every readable and writable public
                    // property is overwritten, and any setters that raise change events update the
                    // icon through the handlers.
                    System.Reflection.PropertyInfo[] properties = oldMarker.GetType().GetProperties();
                    foreach (System.Reflection.PropertyInfo property in properties)
                    {
                        if (property.CanRead && property.CanWrite)
                        {
                            property.SetValue(oldMarker, property.GetValue(newData, null), null); 
                        }
                    }
                }
            }
        }

        #endregion

        #region IEnumerable<IMapObject> Members

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>A System.Collections.Generic.IEnumerator&lt;T&gt; that can be used to iterate through the collection.</returns>
        public IEnumerator<IMapObject> GetEnumerator()
        {
            return this.mapObjects.Keys.GetEnumerator();
        }

        #endregion

        #region IEquatable<T> Members

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="obj">An object to compare with this object.</param>
        /// <returns>True if the current object is equal to the other parameter; otherwise, false.</returns>
        public bool Equals(ICollection<IMapObject> obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Only another MapObjectCollection of exactly the same runtime type can compare equal,
            // and elements are compared in order.
            if (obj.GetType() != this.GetType()) return false;
            if (Count != obj.Count) return false;

            for (int i = 0; i < Count; i++)
            {
                if (!this[i].Equals(obj.ElementAt(i)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns a hash code for the current instance.
        /// </summary>
        /// <returns>A hash code for the current instance.</returns>
        public override int GetHashCode()
        {
            return this.mapObjects.Keys.GetHashCode();
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An System.Collections.IEnumerator object that can be used to iterate through the collection.
        /// </returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Inserts a <see cref="IMapObject"/> instance into the collection.
        /// </summary>
        /// <param name="mapObject"><see cref="IMapObject"/> to be added.</param>
        /// <returns>Newly created <see cref="IMapUserObject"/> instance if mapObject was successfully added; otherwise null.</returns>
        private IMapUserObject InternalAdd(IMapObject mapObject)
        {
            lock (this.thisLock)
            {
                // The check is released before the icon is built, so the insertion itself happens
                // under a separate lock.
                if (this.mapObjects.ContainsKey(mapObject))
                    return null;
            }

            IMarker marker = mapObject as IMarker;
            if (marker != null)
            {
                return AddMarker(marker);
            }

            PolylineBase polyline = mapObject as PolylineBase;
            if (polyline != null)
            {
                return AddPolyline(polyline);
            }

            // Only IMarker and PolylineBase are accepted; anything else throws.
            throw new NotSupportedException("Map object type not supported");
        }

        /// <summary>
        /// Inserts a <see cref="IMarker"/> instance into the collection.
        /// </summary>
        /// <param name="marker"><see cref="IMarker"/> to be added.</param>
        /// <returns>Newly created <see cref="IMapUserObject"/> instance.</returns>
        private IMapUserObject AddMarker(IMarker marker)
        {
            // An icon needs a known location, so an unknown or missing one throws before anything
            // is created.
            if (marker.Location == null || marker.Location.IsUnknown)
                throw new ArgumentException("Marker with invalid location", "marker");

            // The image comes from LiveSight images when they are active, otherwise from
            // MarkerImage; either may be null.
            MarkerImage markerImage = GetMarkerImage(marker);
            byte[] imageData = markerImage != null && markerImage.ImageData != null ? markerImage.ImageData.Data : null;

            var mapIcon = MapIcon.CreateMapIcon(imageData);
            mapIcon.put_Location(marker.Location.ToNmaaGeoCoordinate());
            // Convert.ToUInt32 throws OverflowException on a negative ZIndex.
            mapIcon.put_ZIndex(Convert.ToUInt32(((IMapObject)marker).ZIndex));
            InternalEventCleaner cleaner = new InternalEventCleaner();
            mapIcon.put_Visible(((IMapObject)marker).IsVisible);
            SetupVisibilityChangedHandler(marker, mapIcon, cleaner);

            // Ensures MarkerImage and ImageData exist so later image changes have objects to
            // update.
            if (marker.MarkerImage == null)
            {
                marker.MarkerImage = new MarkerImage();
            }
            if (marker.MarkerImage.ImageData == null)
            {
                marker.MarkerImage.ImageData = new ImageData();
            }
            SetupImageDataChangedHandler(marker, mapIcon, cleaner);

            SetupLocationChangedHandler(marker, mapIcon, cleaner);

            SetupRenderTransformOriginChangedHandler(marker, mapIcon, cleaner);

            // Applies size, anchor and bytes from the image chosen before the defaults above were
            // filled in.
            UpdateMapIcon(mapIcon, markerImage);

            lock (this.thisLock)
            {
                // A duplicate added by another thread between the earlier check and this point
                // makes Add throw here.
                this.mapObjects.Add((IMapObject)marker, mapIcon);
                this.mapObjectsCleaner[(IMapObject)marker] = cleaner;
            }

            return mapIcon;
        }

        /// <summary>
        /// Inserts a <see cref="PolylineBase"/> instance into the collection.
        /// </summary>
        /// <param name="polyline"><see cref="PolylineBase"/> to be added.</param>
        /// <returns>Corresponding <see cref="IMapUserObject"/> instance.</returns>
        private IMapUserObject AddPolyline(PolylineBase polyline)
        {
            lock (this.thisLock)
            {
                if (!this.mapObjects.ContainsKey(polyline))
                {
                    // A polyline brings its own native object, so no handlers or cleaner are
                    // registered for it.
                    this.mapObjects.Add(polyline, polyline.MapUserObject);
                    return polyline.MapUserObject;
                }
                return null;
            }
        }

        /// <summary>
        /// Removes the first occurrence of a specific <see cref="IMapObject"/> instance from the collection.
        /// </summary>
        /// <param name="mapObject"><see cref="IMapObject"/> to be removed.</param>
        /// <returns>Corresponding <see cref="IMapUserObject"/> instance if mapObject is successfully removed; otherwise null.</returns>
        private IMapUserObject InternalRemove(IMapObject mapObject)
        {
            IMapUserObject mapIcon;
            InternalEventCleaner cleaner;

            lock (this.thisLock)
            {
                // Removes the object and runs its cleaner in the same locked section, so its
                // handlers stop updating the icon once it is gone.
                if (this.mapObjects.TryGetValue(mapObject, out mapIcon))
                {
                    this.mapObjects.Remove(mapObject);
                    // Removing event handlers
                    if (this.mapObjectsCleaner.TryGetValue(mapObject, out cleaner))
                    {
                        cleaner.EventsChain();
                        this.mapObjectsCleaner.Remove(mapObject);
                    }
                }
            }
            return mapIcon;
        }
        
        /// <summary>
        /// Handles the ImageChanged event of a <see cref="IMapObject"/> instance.
        /// </summary>
        /// <param name="marker">Instance of <see cref="IMarker"/> which raised ImageChanged event.</param>
        /// <param name="icon">Corresponding <see cref="MapIcon"/> instance.</param>
        private void HandleImageDataChanged(IMarker marker, MapIcon icon)
        {
            // Marker events may fire on any thread; the icon is updated through the UI dispatcher.
            Extensions.EnsureSync(Deployment.Current.Dispatcher, () =>
                {
                    UpdateMapIcon(icon, GetMarkerImage(marker));
                });
        }

        /// <summary>
        /// Picks the image to show: MarkerImage when LiveSight images are missing or inactive,
        /// otherwise the faded or normal tilted-down image.
        /// </summary>
        private MarkerImage GetMarkerImage(IMarker marker)
        {
            if( marker.LiveSightImages == null || !marker.LiveSightImages.IsActive )
            {
                return marker.MarkerImage;
            }
            else
            {
                if (!marker.LiveSightImages.IsFaded)
                {
                    return marker.LiveSightImages.TiltedDownImage;
                }
                else
                {
                    return marker.LiveSightImages.FadedTiltedDownImage;
                }
            }
        }

        /// <summary>
        /// Updates an instance of <see cref="MapIcon"/> based on the data from a <see cref="MarkerImage"/> instance.
        /// </summary>
        /// <param name="mapIcon"><see cref="MapIcon"/> instance to be updated.</param>
        /// <param name="markerImage"><see cref="MarkerImage"/> instance to be used for update.</param>
        private void UpdateMapIcon(IMapIcon mapIcon, MarkerImage markerImage)
        {
            if (mapIcon == null || markerImage == null)
                return;
            var imageData = markerImage.ImageData;

            if (imageData == null)
                return;

            // Size.Empty means no size was given, so the icon keeps its current size.
            if (imageData.Size != Size.Empty)
                mapIcon.put_IconSize(new Windows.Foundation.Size(imageData.Size.Width, imageData.Size.Height));

            mapIcon.put_AnchorPoint(markerImage.GetAnchorPoint());

            // Anchor and size are applied even when there are no bytes to set.
            if (imageData.Data == null)
                return;

            // Update icon bytes
            mapIcon.SetData(imageData.Data);
        }

        private void SetupVisibilityChangedHandler(IMapObject marker, IMapUserObject icon, InternalEventCleaner cleaner)
        {
            // Mirrors the new visibility on the native icon, then lets listeners know which pair
            // changed.
            EventHandler<bool> isVisibleChangedHandler = (sender, isVisible) =>
            {
                icon.put_Visible(isVisible);
                InternalMapObjectIsVisibleChanged(this, 
                                                  new MapObjectIsVisibleChangedEventArgs(marker, icon));
            };

            marker.IsVisibleChanged += isVisibleChangedHandler;

            //Isolate cleaner by initializing in a scope
            {
                // Declared before assignment so the lambda can refer to itself and remove itself
                // from the chain after unhooking.
                InternalEventCleaner.CleanerDelegate isVisibleChangedHandlerCleaner = null;
                isVisibleChangedHandlerCleaner = new InternalEventCleaner.CleanerDelegate(() =>
                {
                    marker.IsVisibleChanged -= isVisibleChangedHandler;
					cleaner.EventsChain -= isVisibleChangedHandlerCleaner;
                });

                cleaner.EventsChain += isVisibleChangedHandlerCleaner;
            }
        }

        private void SetupImageDataChangedHandler(IMarker marker, MapIcon icon, InternalEventCleaner cleaner)
        {
            // ImageDataChanged and TiltedDownMarkerImageChanged share one handler, since both
            // re-pick the image through GetMarkerImage.
            EventHandler imageChangedHandler = (sender, args) =>
            {
                HandleImageDataChanged(marker, icon);
            };
            
			marker.ImageDataChanged += imageChangedHandler;
            
			marker.TiltedDownMarkerImageChanged += imageChangedHandler;

            //Isolate cleaner by initializing in a scope
            {
                InternalEventCleaner.CleanerDelegate imageHandlerCleaner = null;
                imageHandlerCleaner = new InternalEventCleaner.CleanerDelegate(() =>
                {
                    marker.ImageDataChanged -= imageChangedHandler;
                    marker.TiltedDownMarkerImageChanged -= imageChangedHandler;
					cleaner.EventsChain -= imageHandlerCleaner;
                });

                cleaner.EventsChain += imageHandlerCleaner;
            }
        }

        private void SetupLocationChangedHandler(IMarker marker, MapIcon icon, InternalEventCleaner cleaner)
        {
            EventHandler<LocationChangedEventArgs> locationChangedHandler = (sender, args) =>
            {
                IGeoCoordinates geoCoordinates = marker.Location.ToNmaaGeoCoordinate();
                // A location that cannot be converted leaves the icon where it was.
                if (geoCoordinates == null)
                    return;

                icon.put_Location(geoCoordinates);
            };
            
			marker.LocationChanged += locationChangedHandler;

            //Isolate cleaner by initializing in a scope
            {
                InternalEventCleaner.CleanerDelegate locationHandlerCleaner = null;
                locationHandlerCleaner = new InternalEventCleaner.CleanerDelegate(() =>
                {
                    marker.LocationChanged -= locationChangedHandler;
					cleaner.EventsChain -= locationHandlerCleaner;
                });

                cleaner.EventsChain += locationHandlerCleaner;
            }
        }

        private void SetupRenderTransformOriginChangedHandler(IMarker marker, MapIcon icon, InternalEventCleaner cleaner)
        {
            EventHandler transformOriginChangedHandler = (sender, args) =>
            {
                // Only the anchor is recomputed; size and bytes stay as they were.
                if (marker.MarkerImage != null)
                {
                    icon.put_AnchorPoint(marker.MarkerImage.GetAnchorPoint());
                }
            };

            marker.RenderTransformOriginChanged += transformOriginChangedHandler;

            //Isolate cleaner by initializing in a scope
            {
                InternalEventCleaner.CleanerDelegate transformOriginHandlerCleaner = null;
                transformOriginHandlerCleaner = new InternalEventCleaner.CleanerDelegate(() =>
                {
                    marker.RenderTransformOriginChanged -= transformOriginChangedHandler;
					cleaner.EventsChain -= transformOriginHandlerCleaner;
                });

                cleaner.EventsChain += transformOriginHandlerCleaner;
            }
        }

        private void RaiseMapObjectsAdded(IDictionary<IMapObject, IMapUserObject> objects)
        {
            // Changed has no default handler, unlike InternalMapObjectIsVisibleChanged, so it
            // needs a null check.
            if (this.Changed != null)
            {
                this.Changed(this, new MapObjectDictionaryChangedEventArgs<IMapObject, IMapUserObject>(objects, null));
            }
        }

        private void RaiseMapObjectsRemoved(IDictionary<IMapObject, IMapUserObject> objects)
        {
            if (this.Changed != null)
            {
                this.Changed(this, new MapObjectDictionaryChangedEventArgs<IMapObject, IMapUserObject>(null, objects));
            }
        }


        /// <summary>
        /// Holds a multicast delegate of unhook actions; invoking it removes all handlers
        /// registered for one marker.
        /// </summary>
        private class InternalEventCleaner
        {
            public delegate void CleanerDelegate();

            private CleanerDelegate eventsChain = () => { };

            public CleanerDelegate EventsChain
            {
                get { return this.eventsChain; }
                set { this.eventsChain = value; }
            }
        }

        #endregion
    }
}

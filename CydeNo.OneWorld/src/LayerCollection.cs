/*
 * Keeps an ordered list of map layers in which three built-in layers (halo, position and venue)
 * are hidden from the public ICollection view, while any layer that is a Layer instance is put on
 * the map through the map extension. Every public member works on PublicLayers, a fresh list built
 * from allLayers minus privateLayers on each access. Adding, removing or replacing a layer wires
 * its MarkersChanged event so that any BubbleMarker gets the shared BubbleLayer. When LiveSight is
 * supported, it also wires the layer's LiveSight flag, so IsLiveSightEnabled tracks whether any
 * public layer has it on. The constructor creates and adds the private layers once, before any
 * caller can add its own.
 */
using Microsoft.Phone.Maps.Controls;
using Nokia.CALTATO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Device.Location;
using System.Linq;
using System.Threading.Tasks;

namespace CydeNo.OneWorld
{
    public class LayerCollection : ICollection<ILayer>
    {
        /// <summary>
        /// Holds private and public layers in insertion order. The private ones come first because
        /// the constructor adds them before any caller can.
        /// </summary>
        private readonly IList<ILayer> allLayers;
        private readonly MapExtensionWithGestures mapExtension;
        private readonly ILocationSource locationSource;
        private readonly EnablerSettings enablerSettings;
        
        /// <summary>
        /// Assigned in InitializePrivateLayers before the private layers are added. PublicLayers
        /// calls Except on it, so it must be set before any public member runs.
        /// </summary>
        private List<ILayer> privateLayers;
		/// <summary>
		/// Created on first use by CreateHaloLayer and kept in a field, so OnStatusChanged can
		/// detach the same handler that was attached.
		/// </summary>
		private WeakEventListener<LayerCollection, object, LocationStatus> locationStatusWeakListener;
        private bool isLiveSightEnabled;
        /// <summary>
        /// Read once from MapControl in the constructor. When false, no LiveSight handlers are
        /// attached and IsLiveSightEnabled stays false.
        /// </summary>
        private bool isLiveSightSupported;
        /// <summary>
        /// Both events start with an empty handler, so they can be raised without a null check.
        /// </summary>
        public event EventHandler<NotifyCollectionChangedEventArgs> CollectionChanged = (s, e) => { };
        internal event EventHandler IsLiveSightEnabledChanged = (s, e) => { };

        internal LayerCollection(MapExtensionWithGestures mapExtension, Map map, ILocationSource locationSource, EnablerSettings enablerSettings)
        {
            this.locationSource = locationSource;
            this.mapExtension = mapExtension;
            this.enablerSettings = enablerSettings;
            this.allLayers = new List<ILayer>();
            this.isLiveSightSupported = MapControl.IsLiveSightSupported;
            
            this.InitializePrivateLayers(map);
        }

        internal PositionLayer PositionLayer
        { get; set; }

        internal Venue.Controls.VenueCoreLayer VenueLayer
        { get; set; }

        internal HaloLayer HaloLayer
        { get; set; }

        internal BubbleLayer BubbleLayer
        { get; set; }

        internal IList<ILayer> AllLayers
        {
            get
            {
                return allLayers;
            }
        }

        internal bool IsLiveSightEnabled
        {
            get
            {
                return this.isLiveSightEnabled;
            }
            // Raises IsLiveSightEnabledChanged only on a real change: setting true twice in a row
            // raises one event.
            private set
            {
                if (value == this.isLiveSightEnabled)
                {
                    return;
                }

                this.isLiveSightEnabled = value;
                this.IsLiveSightEnabledChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Except also drops duplicates, and ToList makes a snapshot, so Clear and the enumerators
        /// can change allLayers while walking the result. Each access costs a pass over allLayers.
        /// </summary>
        private IList<ILayer> PublicLayers
        {
            get
            {
                return allLayers.Except(privateLayers).ToList();
            }
        }

        public int Count
        {
            get
            {
                return this.PublicLayers.Count;
            }
        }

        /// <summary>
        /// The index is a position in the public view, not in allLayers. For example, with the
        /// three private layers first, public index 0 is allLayers[3].
        /// </summary>
        public ILayer this[int index]
        {
            get
            {
                return this.PublicLayers[index];
            }
            set
            {
                // Assigning the layer that is already at that index does nothing and raises no
                // event.
                var oldLayer = this.PublicLayers[index];
                if (oldLayer == value)
                {
                    return;
                }

                // The old layer leaves the map as in Remove, and the new one joins it as in Add,
                // at the position of the public layer being replaced in allLayers.
                if (this.isLiveSightSupported)
                {
                    oldLayer.IsLiveSightEnabledChanged -= this.OnLayerIsLiveSightEnabledChanged;
                }

                oldLayer.MarkersChanged -= this.OnLayerMarkersChanged;

                Layer oldNodeLayer = oldLayer as Layer;
                if (oldNodeLayer != null)
                {
                    this.mapExtension.RemoveMapObject(oldNodeLayer.MapLayer);
                }

                this.allLayers[this.allLayers.IndexOf(oldLayer)] = value;

                Layer nodeLayer = value as Layer;
                if (nodeLayer != null)
                {
                    this.mapExtension.AddMapObject(nodeLayer.MapLayer);
                }

                this.AssignBubbleLayer(value.MapObjects.OfType<BubbleMarker>().ToList());
                value.MarkersChanged += this.OnLayerMarkersChanged;

                if (this.isLiveSightSupported)
                {
                    value.IsLiveSightEnabledChanged += this.OnLayerIsLiveSightEnabledChanged;
                }

                // The Replace event carries the public index, not the position in allLayers.
                this.CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, oldLayer, index));
                this.UpdateLiveSightEnabledStatus();
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Contains checks only the public view, so adding a public layer a second time is ignored.
        /// Private layers pass this check because they are excluded from that view.
        /// </summary>
        public void Add(ILayer layer)
        {
            if (this.Contains(layer))
            {
                return;
            }

            this.allLayers.Add(layer);

            Layer nodeLayer = layer as Layer;
            if (nodeLayer != null)
            {
                this.mapExtension.AddMapObject(nodeLayer.MapLayer);
            }

            this.AssignBubbleLayer(layer.MapObjects.OfType<BubbleMarker>().ToList());
            layer.MarkersChanged += this.OnLayerMarkersChanged;

            // Private layers get no CollectionChanged event and no LiveSight subscription, so they
            // never affect IsLiveSightEnabled.
            if (!privateLayers.Contains(layer))
            {
                this.CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, layer));

                if (this.isLiveSightSupported)
                {
                    this.UpdateLiveSightEnabledStatus();
                    layer.IsLiveSightEnabledChanged += this.OnLayerIsLiveSightEnabledChanged;
                }
            }
        }

        /// <summary>
        /// Clears each public layer's map objects as well as removing it. Private layers are left
        /// untouched.
        /// </summary>
        public void Clear()
        {
            // This same snapshot becomes the item list of the single Remove event. When there were
            // no public layers, no event is raised and the LiveSight state is not recomputed.
            IList<ILayer> removedLayers = this.PublicLayers;

            foreach (ILayer layer in this.PublicLayers)
            {
                layer.MarkersChanged -= this.OnLayerMarkersChanged;
                layer.MapObjects.Clear();

                Layer nodeLayer = layer as Layer;

                if (nodeLayer != null)
                {
                    if (this.isLiveSightSupported)
                    {
                        nodeLayer.IsLiveSightEnabledChanged -= this.OnLayerIsLiveSightEnabledChanged;
                    }

                    this.mapExtension.RemoveMapObject(nodeLayer.MapLayer);
                }

                this.allLayers.Remove(layer);
            }

            if (removedLayers.Any())
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedLayers));
                this.UpdateLiveSightEnabledStatus();
            }
        }

        public bool Contains(ILayer layer)
        {
            return this.PublicLayers.Contains(layer);
        }

        public void CopyTo(ILayer[] array, int arrayIndex)
        {
            this.PublicLayers.CopyTo(array, arrayIndex);
        }

        public int IndexOf(ILayer layer)
        {
            return this.PublicLayers.IndexOf(layer);
        }

        /// <summary>
        /// Also clears the layer's map objects, so the caller gets back an empty layer. Unknown and
        /// private layers return false without raising an event.
        /// </summary>
        public bool Remove(ILayer layer)
        {
            if (this.Contains(layer) && !privateLayers.Contains(layer))
            {
                if (this.isLiveSightSupported)
                {
                    layer.IsLiveSightEnabledChanged -= this.OnLayerIsLiveSightEnabledChanged;
                }

                layer.MarkersChanged -= this.OnLayerMarkersChanged;
                layer.MapObjects.Clear();

                Layer nodeLayer = layer as Layer;
                if (nodeLayer != null)
                {
                    this.mapExtension.RemoveMapObject(nodeLayer.MapLayer);
                }

                bool removed = this.allLayers.Remove(layer);

                this.CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, layer));
                this.UpdateLiveSightEnabledStatus();
                return removed;
            }

            return false;
        }

        /// <summary>
        /// Delegates to the shared BubbleLayer; the returned task is the one from HideInfoBubble.
        /// </summary>
        public Task CloseOpenInfoBubble(bool animate)
        {
            return this.BubbleLayer.HideInfoBubble(animate); 
        }

        /// <summary>
        /// Enumerates a snapshot, so layers added or removed after this call are not seen by the
        /// enumerator.
        /// </summary>
        public IEnumerator<ILayer> GetEnumerator()
        {
            return new LayerEnumerator(this.PublicLayers);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new LayerEnumerator(this.PublicLayers);
        }

        /// <summary>
        /// The order matters. BubbleLayer must exist before VenueLayer, which takes it.
        /// PositionLayer must exist before CreateHaloLayer, which reads its map objects.
        /// privateLayers must be assigned before Add, whose Contains check goes through Except on
        /// it.
        /// </summary>
        private void InitializePrivateLayers(Map map)
        {
            this.BubbleLayer = new BubbleLayer(map);
            this.PositionLayer = new PositionLayer(this.locationSource, this.enablerSettings) {ZIndex = -1};
            this.VenueLayer = new Venue.Controls.VenueCoreLayer(map, this.BubbleLayer, this.enablerSettings);
            this.HaloLayer = this.CreateHaloLayer();

            // Forwards every map pitch change to the position layer.
            map.PitchChanged += (sender, args) =>
            {
                this.PositionLayer.MapPitch = map.Pitch;
            };

            // BubbleLayer is not in this list and is never passed to Add, so it is neither in
            // allLayers nor put on the map here.
            privateLayers = new List<ILayer> { this.HaloLayer, this.PositionLayer, this.VenueLayer };
            privateLayers.ForEach(Add);
        }

        /// <summary>
        /// Only additions are handled; removed markers keep whatever BubbleLayer they already had.
        /// </summary>
        private void OnLayerMarkersChanged(object sender, MapObjectCollectionChangedEventArgs args)
        {
            if (args.AddedMarkers != null && args.AddedMarkers.Count > 0)
            {
                this.AssignBubbleLayer(args.AddedMarkers.OfType<BubbleMarker>().ToList());
            }
        }

        /// <summary>
        /// A null or empty list returns early; otherwise every marker in it is pointed at the
        /// shared BubbleLayer.
        /// </summary>
        private void AssignBubbleLayer(IList<BubbleMarker> bubbleMarkers)
        {
            if (bubbleMarkers == null || !bubbleMarkers.Any())
            {
                return;
            }

            foreach (BubbleMarker marker in bubbleMarkers)
            {
                marker.BubbleLayer = this.BubbleLayer;
            }
        }

        /// <summary>
        /// If the position layer already holds its MyPositionInfoBubbleData, the halo gets it now.
        /// Otherwise the halo is built with null and the status listener attaches the data later in
        /// OnStatusChanged. The halo's ZIndex is -3, against -1 for the position layer.
        /// </summary>
        private HaloLayer CreateHaloLayer()
        {
            if (this.locationStatusWeakListener == null)
            {
                this.locationStatusWeakListener = new WeakEventListener<LayerCollection, object, LocationStatus>(this)
                {
                    OnEventAction = (i, s, e) => i.OnStatusChanged(s, e)
                };
            }

            MyPositionInfoBubbleData myPositionData = this.PositionLayer.MapObjects.OfType<MyPositionInfoBubbleData>().FirstOrDefault();

            if (myPositionData == null)
            {
                this.locationSource.StatusChanged += this.locationStatusWeakListener.OnEvent;
            }

            return new HaloLayer(myPositionData, this.mapExtension, this.locationSource, this.enablerSettings) { ZIndex = -3, IsLiveSightEnabled = false };
        }

        /// <summary>
        /// Each status change checks the position layer again. The first time the bubble data
        /// exists, the listener is detached and the data is attached to the halo, so later status
        /// changes no longer reach this method.
        /// </summary>
        private void OnStatusChanged(object sender, LocationStatus locationStatus)
        {
            MyPositionInfoBubbleData myPositionData = this.PositionLayer.MapObjects.OfType<MyPositionInfoBubbleData>().FirstOrDefault();

            if (myPositionData != null)
            {
                this.locationSource.StatusChanged -= this.locationStatusWeakListener.OnEvent;
                this.HaloLayer.AttachParentToHaloMarker(myPositionData);
            }
        }

        private void OnLayerIsLiveSightEnabledChanged(object sender, EventArgs e)
        {
            this.UpdateLiveSightEnabledStatus();
        }

        /// <summary>
        /// For example, with two public layers whose flags are false and true, the result is true.
        /// Removing the second layer gives false and raises one change event.
        /// </summary>
        private void UpdateLiveSightEnabledStatus()
        {
            if (!this.isLiveSightSupported)
            {
                return;
            }

            this.IsLiveSightEnabled = this.PublicLayers.Any(o => o.IsLiveSightEnabled);
        }
    }
}

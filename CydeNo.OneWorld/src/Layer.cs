using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using CydeNo.OneWorld.Events;
using CydeNo.OneWorld.Extended;
using Nokia.CALTATO;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Implementation of the layer on which different kind of markers can be placed. 
    /// All layers are observables. Setting the Z-Index of an MapOverlay defines
    /// which position they should be in on the map. A layer that has a higher Z-Index 
    /// would be above a layer that has a lower Z-Index on the map. 
    /// </summary>
    public class Layer : DependencyObject, ILayer
    {
        /// <summary>
        /// New layers start with engine z-index 2, which is the same as ZIndex 0 after the +2
        /// offset in the ZIndex setter.
        /// </summary>
        private const int DefaultLayerIndex = 2;
        private int zIndex;

        /// <summary>
        /// The markers changed event
        /// </summary>
        private MapObjectCollectionChangedEventHandler markersChanged;

        /// <summary>
        /// The is live sight enabled changed event
        /// </summary>
        private EventHandler isLiveSightEnabledChanged;

        /// <summary>
        /// Is visible property changed event
        /// </summary>
        private EventHandler isVisibleChanged = (sender, args) => { };
        /// <summary>
        /// Called when the value of Layer.IsVisible property is changed.
        /// </summary>
        protected virtual void OnIsVisibleChanged(bool isVisible)
        {
        }

        /// <summary>
        /// Indentifies the IsLiveSightEnabledProperty dependency property.
        /// </summary>
        public static readonly DependencyProperty IsLiveSightEnabledProperty =
            DependencyProperty.Register("IsLiveSightEnabled", typeof(bool), typeof(Layer), new PropertyMetadata(true, OnIsLiveSightEnabledChanged));

        /// <summary>
        /// Identifies the IsHittestVisibleProperty dependency property.
        /// </summary>
        public static readonly DependencyProperty IsHitTestVisibleProperty =
            DependencyProperty.Register("IsHitTestVisible", typeof(bool), typeof(Layer), new PropertyMetadata(true, null));

        /// <summary>
        /// Identifies the IsVisibleProperty dependency property.
        /// </summary>
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.Register("IsVisible", typeof(bool), typeof(Layer), new PropertyMetadata(true, OnIsVisiblePropertyChanged));

        /// <summary>
        /// Initializes a new instance of the Layer class.
        /// </summary>
        public Layer()
        {
            MapLayer = new MapLayer { ZIndex = DefaultLayerIndex };

            // Create the MapObjectCollection.
            MapObjects = new MapObjectCollection();
            // Changes to the collection are mirrored into the engine layer by
            // OnObjectCollectionChanged.
            MapObjects.Changed += OnObjectCollectionChanged;
        }

        #region Events

        /// <summary>
        /// Occurs when the markers object collection in the layer is changed. 
        /// </summary>
        public event MapObjectCollectionChangedEventHandler MarkersChanged
        {
            add
            {
                // Add and remove use a compare-exchange loop so that handlers can be changed from
                // several threads without losing updates.
                MapObjectCollectionChangedEventHandler markersHandlerOld;
                MapObjectCollectionChangedEventHandler markersHandlerCurrent = markersChanged;

                do
                {
                    markersHandlerOld = markersHandlerCurrent;
                    MapObjectCollectionChangedEventHandler markersHandlerNew =
                        (MapObjectCollectionChangedEventHandler)Delegate.Combine(markersHandlerOld, value);
                    // If another thread replaced the delegate in the meantime, the loop retries
                    // with that newer value.
                    markersHandlerCurrent = Interlocked.CompareExchange<MapObjectCollectionChangedEventHandler>(ref markersChanged, markersHandlerNew, markersHandlerOld);
                } while (markersHandlerCurrent != markersHandlerOld);
            }

            remove
            {
                MapObjectCollectionChangedEventHandler markersHandlerOld;
                MapObjectCollectionChangedEventHandler markersHandlerCurrent = markersChanged;

                do
                {
                    markersHandlerOld = markersHandlerCurrent;
                    MapObjectCollectionChangedEventHandler markersHandlerNew =
                        (MapObjectCollectionChangedEventHandler)Delegate.Remove(markersHandlerOld, value);
                    markersHandlerCurrent = Interlocked.CompareExchange(ref markersChanged, markersHandlerNew, markersHandlerOld);
                } while (markersHandlerCurrent != markersHandlerOld);
            }
        }

        /// <summary>
        /// Occurs when the IsLiveSightEnabled property value changes.
        /// </summary>
        public event EventHandler IsLiveSightEnabledChanged
        {
            add
            {
                EventHandler isLiveSightEnabledHandlerOld;
                EventHandler isLiveSightEnabledHandlerCurrent = isLiveSightEnabledChanged;

                do
                {
                    isLiveSightEnabledHandlerOld = isLiveSightEnabledHandlerCurrent;
                    EventHandler isLiveSightEnabledHandlerNew = (EventHandler)Delegate.Combine(isLiveSightEnabledHandlerOld, value);
                    isLiveSightEnabledHandlerCurrent = Interlocked.CompareExchange(ref isLiveSightEnabledChanged, isLiveSightEnabledHandlerNew, isLiveSightEnabledHandlerOld);
                } while (isLiveSightEnabledHandlerCurrent != isLiveSightEnabledHandlerOld);
            }

            remove
            {
                EventHandler isLiveSightEnabledHandlerOld;
                EventHandler isLiveSightEnabledHandlerCurrent = isLiveSightEnabledChanged;

                do
                {
                    isLiveSightEnabledHandlerOld = isLiveSightEnabledHandlerCurrent;
                    EventHandler isLiveSightEnabledHandlerNew = (EventHandler)Delegate.Remove(isLiveSightEnabledHandlerOld, value);
                    isLiveSightEnabledHandlerCurrent = Interlocked.CompareExchange(ref isLiveSightEnabledChanged, isLiveSightEnabledHandlerNew, isLiveSightEnabledHandlerOld);
                } while (isLiveSightEnabledHandlerCurrent != isLiveSightEnabledHandlerOld);
            }
        }

        /// <summary>
        /// Occurs when the IsVisible property value changes.
        /// </summary>
        public event EventHandler IsVisibleChanged
        {
            add
            {
                EventHandler isVisibleHandlerOld;
                EventHandler isVisibleHandlerCurrent = isVisibleChanged;

                do
                {
                    isVisibleHandlerOld = isVisibleHandlerCurrent;
                    EventHandler isVisibleHandlerNew = (EventHandler)Delegate.Combine(isVisibleHandlerOld, value);
                    isVisibleHandlerCurrent = Interlocked.CompareExchange(ref isVisibleChanged, isVisibleHandlerNew, isVisibleHandlerOld);
                } while (isVisibleHandlerCurrent != isVisibleHandlerOld);
            }

            remove
            {
                EventHandler isVisibleHandlerOld;
                EventHandler isVisibleHandlerCurrent = isVisibleChanged;

                do
                {
                    isVisibleHandlerOld = isVisibleHandlerCurrent;
                    EventHandler isVisibleHandlerNew = (EventHandler)Delegate.Remove(isVisibleHandlerOld, value);
                    isVisibleHandlerCurrent = Interlocked.CompareExchange(ref isVisibleChanged, isVisibleHandlerNew, isVisibleHandlerOld);
                } while (isVisibleHandlerCurrent != isVisibleHandlerOld);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether LiveSight is enabled for this layer.
        /// </summary>
        public bool IsLiveSightEnabled
        {
            get
            {
                return (bool)GetValue(IsLiveSightEnabledProperty);
            }

            set
            {
                SetValue(IsLiveSightEnabledProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value that indicates whether people are able to hittest markers within the layer, 
        /// and show infobubbles if they interacts with markers.
        /// </summary>
        public bool IsHitTestVisible
        {
            get
            {
                return (bool)GetValue(IsHitTestVisibleProperty);
            }

            set
            {
                SetValue(IsHitTestVisibleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value that indicates whether this layer is visible.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return (bool)GetValue(IsVisibleProperty);
            }

            set
            {
                SetValue(IsVisibleProperty, value);
            }
        }

        /// <summary>
        /// Z-order represents the vertical direction in a 3-D layout system. 
        /// Objects that have higher Z-order (by default it will be 0) 
        /// will appear in front of objects with lower Z-order values. 
        /// </summary>
        public int ZIndex
        {
            get
            {
                return zIndex;
            }

            set
            {
                zIndex = value;
                // markers should be on top of InfobubbleView layer, thus +2 to original value
                MapLayer.ZIndex = Convert.ToUInt32(Math.Max(0, value + 2));
            }
        }

        /// <summary>
        /// Gets markers collection.
        /// </summary>
        public MapObjectCollection MapObjects { get; private set; }

        /// <summary>
        /// Gets the engine map layer
        /// </summary>
        internal MapLayer MapLayer { get; private set; }

        #endregion

        #region Callback

        private static void OnIsLiveSightEnabledChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            Layer layer = sender as Layer;
            // The handler may be null because this field has no default no-op delegate.
            if (layer != null && layer.isLiveSightEnabledChanged != null)
            {
                layer.isLiveSightEnabledChanged(layer, EventArgs.Empty);
            }
        }

        private static void OnIsVisiblePropertyChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            Layer layer = sender as Layer;
            if ((layer == null) || (layer.MapLayer == null))
            {
                return;
            }

            // The engine layer's visibility is updated before the subclass hook and the handlers
            // run, so they already observe the new state.
            layer.MapLayer.Visible = (bool)args.NewValue;

            layer.OnIsVisibleChanged((bool)args.NewValue);
            // No null check is needed here because the field starts as a no-op delegate.
            layer.isVisibleChanged(layer, EventArgs.Empty);
        }

        /// <summary>
        /// Called when object collection has been changed
        /// </summary>
        /// <param name="sender">The object that raises the event.</param>
        /// <param name="args">Configure the info for the event occured.</param>
        private void OnObjectCollectionChanged(object sender, MapObjectDictionaryChangedEventArgs<IMapObject, IMapUserObject> args)
        {
            if (args == null)
            {
                return;
            }

            // Load the markers in layer mapoverlay
            IList<IMapObject> addedMarkers = null;
            IList<IMapObject> removedMarkers = null;

            if (args.AddedMapObjects != null && args.AddedMapObjects.Any())
            {
                addedMarkers = args.AddedMapObjects.Keys.ToList();
                foreach (var m in args.AddedMapObjects.Values.Where(m => m != null))
                {
                    // The contains check prevents the same engine object from being added to the
                    // engine layer twice.
                    if (!MapLayer.Objects.Contains(m))
                    {
                        MapLayer.AddMapObject(m);
                    }
                }
            }

            if (args.RemovedMapObjects != null && args.RemovedMapObjects.Any())
            {
                removedMarkers = args.RemovedMapObjects.Keys.ToList();
                // When the removed keys equal the whole collection, everything is cleared in one
                // call instead of one call per object.
                if (MapObjects.Equals(args.RemovedMapObjects.Keys))
                {
                    MapLayer.RemoveAllMapObjects();
                }
                else
                {
                    foreach (var m in args.RemovedMapObjects.Values.Where(m => m != null))
                    {
                        MapLayer.RemoveMapObject(m);
                    }
                }
            }

            // propagate event to clients
            if (addedMarkers == null && removedMarkers == null)
            {
                return;
            }

            // Handlers are invoked on the UI dispatcher, because collection changes may arrive on
            // another thread.
            Deployment.Current.Dispatcher.EnsureSync(
                () =>
                    {
                        // propagate events only if there are changes
                        if (markersChanged != null)
                        {
                            markersChanged(this, new MapObjectCollectionChangedEventArgs(addedMarkers, removedMarkers));
                        }
                    });
        }

        #endregion
    }
}

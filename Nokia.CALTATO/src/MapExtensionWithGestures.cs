namespace Nokia.CALTATO
{
    ///
    /// This class is a C# wrapper for the map extension with enhanced gesture support.
    /// NOTE: The doxygen API documentation can also be used as a reference for the methods and events.
    ///
    public class MapExtensionWithGestures : IMapExtension, IMap, System.IDisposable
    {
        ///
        /// Creates the wrapper for the given map control and hooks up the map extension and gesture events.
        ///
        /// The map control to extend.
        public MapExtensionWithGestures(Microsoft.Phone.Maps.Controls.Map mapControl)
        {
            // The engine is bound to this control through the control's UniqueId, narrowed to
            // uint. Every call on this wrapper acts on the map of the control passed in here.
            mapExtension = new MapExtension((uint)mapControl.UniqueId);
            // Engine notifications are hooked before the touch listener is built, so a change that
            // happens during that setup is still forwarded.
            mapExtension.PropertyChanged += mapExtWrapper_PropertyChanged;
            mapExtension.AnimationDone += mapExtWrapper_AnimationDone;

            // The touch listener gets the control, the engine and this wrapper. Passing the
            // wrapper lets the listener reach the internal onTouchFrameOnMapReported and raise
            // TouchFrameOnMapReported. Dispose later unhooks every gesture subscription made below
            // and disposes this listener.
            touchHandler = new RawTouchListener(mapControl, mapExtension, this);
            // Each gesture event is re-raised as a wrapper event with this wrapper as sender, so
            // subscribers never see the Gesture object. Any handler added here must also be
            // removed in Dispose.
            touchHandler.Gesture.PanTriggered += mapExtWrapper_PanTriggered;
            touchHandler.Gesture.PinchTriggered += mapExtWrapper_PinchTriggered;
            touchHandler.Gesture.FlickTriggered += mapExtWrapper_FlickTriggered;
            touchHandler.Gesture.TapTriggered += mapExtWrapper_TapTriggered;
            touchHandler.Gesture.DoubleTapTriggered += mapExtWrapper_DoubleTapTriggered;
            touchHandler.Gesture.TouchAndHoldTriggered += mapExtWrapper_TouchAndHoldTriggered;
            touchHandler.Gesture.TwoFingerTapTriggered += mapExtWrapper_TwoFingerTapTriggered;
            touchHandler.Gesture.TwoFingerActiveTriggered += mapExtWrapper_TwoFingerActiveTriggered;
            touchHandler.Gesture.GestureEnded += mapExtWrapper_GestureEnded;
        }

        ///
        /// Sets the new view of the map by using model coordinates.

        /// The first required parameter specifies the new center of map. The other four parameters
        /// specify the new view settings. The new view settings aren't applied until
        ///  is called.
        ///
        /// With this version of MoveTo method, animations are finished normally. This means that at the end of an
        /// animation, the Development Map holds exactly the given center location and requested zoom level (if the
        ///  did not return an error during the zoom level transition). This is true
        /// also when an animation to the center location is halted for a higher-precedence request, such as a user
        /// gesture or an external MoveTo request.
        ///
        /// If the data for the newly requested location and zoom level is not available in the data cache (for example, because the
        /// network connection is getting the data for the view very slowly), then the presented view in the Development Map
        /// will not be the same location and zoom level as the requested view.
        /// However, if the data is not available, a background request for the desired data is issued. When the background request is
        /// finished, the original request for the map view is retried.
        ///
        /// A MoveTo() call (or similar map-set) that starts or overrides an active animation causes a
        ///  to be fired in the previous animation. It is
        /// recommended to take this into account if your application uses animation callback.
        ///
        /// Path: Nokia::Maps::Map
        ///
        /// Instance of geo coordinates specifying the new location of the center of the Development Map.
        /// Integer zoom scale (250 - 2048000)
        /// Heading container: 0-360. Initial value of -1.
        /// Pitch container: 20-90. Initial value of -1.
        /// A reference to an animation object containing animation status and animation completed responses. It is provided to the application as callback.
        /// If the user specified inconsistent values for the new map requests (e.g. too small of a zoom value).
        /// An animation is already in progress, overrides that animation.
        public void MoveTo(IGeoCoordinates center, int zoomScale, int heading, int pitch, Animation animation)
        {
            // Pure forwarding. Range checks, animation overriding and AnimationDone behaviour all
            // belong to the engine. The wrapper adds no validation.
            mapExtension.MoveTo(center, zoomScale, heading, pitch, animation);
        }

        ///
        /// Sets the new view of the map by using both screen and model coordinates.

        /// This version of overloaded MoveTo method uses both model and screen coordinates. The screen coordinates are specified by
        /// three parameters. The new view settings are not applied until  is called.
        ///
        /// With this version of MoveTo method, animations are finished normally. This means that at the end of an
        /// animation, the Development Map exactly displays the given geo rectangle, and closest zoom level for those geo bounds.
        /// Notice that if the given rectangle contains objects which are very far away, there is chance that certain zoom levels are
        /// not valid for the given geo region such that valid zoom levels are not in between minzoomscale and maxzoomscale. This is
        /// true also when an animation to the center location is halted for a higher-precedence request, such as a user gesture or an
        /// external MoveTo request.
        ///
        /// If the data for the newly requested location and zoom level is not available in the data cache (for example, because the
        /// network connection is getting the data for the view very slowly), then the presented view in the Development Map
        /// will not be the same location and zoom level as the requested view.
        /// However, if the data is not available, a background request for the desired data is issued. When the background request is
        /// finished, the original request for the map view is retried.
        ///
        /// A MoveTo() call (or similar map-set) that starts or overrides an active animation causes a
        ///  to be fired in the previous animation. It is
        /// recommended to take this into account if the application uses animation callback.
        ///
        /// Path: Nokia::Maps::Map
        ///
        /// Instance of geo rectangle.
        /// Instance of pixel rectangle.
        /// Heading container: 0-360. Initial value of -1.
        /// Pitch container: 20-90. Initial value of -1.
        /// A reference to an animation object containing animation status and animation completed responses. It is provided to the application as callback.
        /// If the user specified inconsistent values for the new map requests (e.g. too small of a zoom value).
        /// An animation is already in progress, overrides that animation.
        public void MoveTo(IGeoRect geoRect, Windows.Foundation.Rect pixelRect, int heading, int pitch, Animation animation)
        {
            // Same forwarding as the centre-based overload, with a geo rectangle fitted into a
            // pixel rectangle.
            mapExtension.MoveTo(geoRect, pixelRect, heading, pitch, animation);
        }

        ///
        /// Sets the new view of the map by using both screen and model coordinates.

        /// This version of overloaded MoveTo method uses both model and screen coordinates. The screen coordinates are specified by
        /// three parameters. The new view settings are not applied until  is called.
        ///
        /// With this version of MoveTo method, animations are finished normally. This means that at the end of an
        /// animation, the Development Map exactly displays the given geo rectangle, and closest zoom level for those geo bounds.
        /// Notice that if the given rectangle contains objects which are very far away, there is chance that certain zoom levels are
        /// not valid for the given geo region such that valid zoom levels are not in between minzoomscale and maxzoomscale. This is
        /// true also when an animation to the center location is halted for a higher-precedence request, such as a user gesture or an
        /// external MoveTo request.
        ///
        /// If the data for the newly requested location and zoom level is not available in the data cache (for example, because the
        /// network connection is getting the data for the view very slowly), then the presented view in the Development Map
        /// will not be the same location and zoom level as the requested view.
        /// However, if the data is not available, a background request for the desired data is issued. When the background request is
        /// finished, the original request for the map view is retried.
        ///
        /// A MoveTo() call (or similar map-set) that starts or overrides an active animation causes a
        ///  to be fired in the previous animation. It is
        /// recommended to take this into account if the application uses animation callback.
        ///
        /// Path: Nokia::Maps::Map
        ///
        /// Instance of geo rectangle.
        /// Instance of pixel rectangle.
        /// A reference to an animation object containing animation status and animation completed responses. It is provided to the application as callback.
        /// If the user specified inconsistent values for the new map requests (e.g. too small of a zoom value).
        /// An animation is already in progress, overrides that animation.
        public void MoveTo(IGeoRect geoRect, Windows.Foundation.Rect pixelRect, Animation animation)
        {
            // Overload without heading and pitch. The engine decides what it does with those
            // values.
            mapExtension.MoveTo(geoRect, pixelRect, animation);
        }

        ///
        /// Adds the specified map object to this MapExtension.

        /// The specified MapObject are added as a child object of the root object in scene graph maintained by the MapExtension.
        /// Child objects are processed recursively in the tree order. If the specified map object has already been added, or it is
        /// null, then this method has no effect. If the added map object has specified  as
        ///  , the method has no effect.
        ///
        /// If map object  to be added is not yet processed and this method is called in a native render thread, the operation will be
        /// postponed to be done later when the map object is processed in rendering queue. See the details why operations are queued
        /// at Nokia::Maps::MapExtension::ProcessOperationInQueue. In this case, this method will always return true.
        ///
        /// Since the internal data structure is a tree with only one level, the hierarchy for the child objects doesn't have any
        /// effect in rendering order. The child objects are always drawn in the order they are added to the scene graph. Also,
        /// Although the root map object is never drawn to scene, its properties are inherited by their children. Therefore, if you
        /// modify the root object's properties, it also affects the children's properties resulting drawing properties accordingly.
        ///
        /// Path: MapObject
        ///
        /// The map object to add.
        public void AddMapObject(IMapObject mapObject)
        {
            mapExtension.AddMapObject(mapObject);
        }

        ///
        /// Removes the specified map object from the MapExtension.

        /// Removes the specified map object from the MapExtension. If the specified map object to remove is not direct child of
        /// root object, this call will have no effect. If you want to remove the child deep inside the internal data structure,
        /// you can either call RemoveMapObject for the direct parent, or set the visibility of the child not to show. When the
        /// visibility is no longer visible, it won't be selectable thus the same effect.
        ///
        /// If called from a native render thread, the call will not be processed immediately but will be queued and processed at
        /// next processing of the dynamic scene. See the details why operations are queued at
        /// Nokia::Maps::MapExtension::ProcessOperationInQueue. In case the  is
        /// null, the method does nothing.
        ///
        /// Path: MapObject
        ///
        /// The map object to remove.
        public void RemoveMapObject(IMapObject mapObject)
        {
            mapExtension.RemoveMapObject(mapObject);
        }

        ///
        /// Adds the specified Raster tile source to this MapExtension.

        /// The specified Raster tile source is added to the MapExtension. The Raster tile source will take part in map
        /// rendering and hence is then visible on screen. Additionally, it can be retrieved with GetRasterTileSources, and
        /// removed with RemoveRasterTileSource.
        ///
        /// If  tile source is specified for production (e.g. HTTP) caching via its
        ///  member, the caching takes effect only after its
        ///  flag is  true.
        ///  The tile source is automatically set to be online when it is added on map extension.
        ///
        /// If you specify a tile source using resistance cache (resistanceMode is greater than
        /// Nokia::Maps::ResistanceMode::Disabled) and  is provided.
        ///  You must call MapExtension::SetResourceConfiguration before add the first
        ///  tile provider using resistance cache.
        ///
        /// Path: RasterTileSource
        ///
        /// The Raster tile source object to add. It shall be of the one of the following subclasses
        /// of  interface:
        ///
        /// If the argument value is null.
        public void AddRasterTileSource(IRasterTileSource source)
        {
            mapExtension.AddRasterTileSource(source);
        }

        ///
        /// Removes the specified Raster tile source from this MapExtension.

        /// The specified Raster tile source is removed from the MapExtension, so that it is no longer visible on the map.
        ///
        /// An attempt to remove a Raster tile source that hasn't been added to the renderer has no effect (and also does not
        /// throw any errors).
        ///
        /// The specified tile source will be disconnected from the network and the pending requests will be cancelled after
        /// it is removed from the map.
        ///
        /// Path: RasterTileSource
        ///
        /// The Raster tile source object to remove.
        public void RemoveRasterTileSource(IRasterTileSource source)
        {
            mapExtension.RemoveRasterTileSource(source);
        }

        ///
        /// Sets the values for automatic perspective view transition.

        /// If both values are 0, the perspective view is fixed to the zoom level specified in Development Map::SetInitialView().
        /// Otherwise the perspective is changed automatically from  (2-towards 3-dimensional)
        /// and to  (3-towards 2-dimensional) starting and ending
        /// at the given zoom level.  The order of given zoom levels is not significant. Values 19.0f..1.0f are valid. If both given
        /// values are 0, automatic perspective is disabled and  is set to zero.
        ///
        /// This setting overrides setting Pitch.
        ///
        /// Values from NOP settings file are used by default, for example 13.25,14.75.
        ///
        /// Path: Nokia::Maps::Map
        ///
        /// The specified zoom level which triggers the start of the transition towards a two dimensional view.
        /// The specified zoom level which triggers the start of the transition towards a three dimensional view.
        /// If the user specified invalid zoom level outside the supported range 1-19.
        ///
        /// True if both parameters are within range else false.
        /// <seealso cref="GetAutomaticPerspective"/>
        public bool SetAutomaticPerspective(float fromZoomLevel, float toZoomLevel)
        {
            // The engine's range check is passed back unchanged as the return value.
            return mapExtension.SetAutomaticPerspective(fromZoomLevel, toZoomLevel);
        }

        ///
        /// Gets the values for automatic perspective view transition.

        /// Path: Nokia::Maps::Map
        ///
        /// The zoom level what triggers the transition starts towards a two dimensional view.
        /// The zoom level what triggers the transition starts towards a three dimensional view.
        ///
        /// true if automatic perspective is enabled else false (when both zoom levels are 0).
        /// <seealso cref="SetAutomaticPerspective"/>
        public bool GetAutomaticPerspective(out float fromZoomLevel, out float toZoomLevel)
        {
            return mapExtension.GetAutomaticPerspective(out fromZoomLevel, out toZoomLevel);
        }

        ///
        /// Resets the Automatic Perspective settings to the default values specified in this API.
        public void ResetAutomaticPerspective()
        {
            mapExtension.ResetAutomaticPerspective();
        }

        ///
        /// Selects the objects at given screen point.
        ///
        /// This returns a list which contains map objects selected by screen X and Y coordinate.
        /// MapObject at the base render collection
        /// and MapObject at all the nested Map Object Collection will be included in searching operation.
        /// Please be aware that if  the map object is ,
        /// map object located on the subaltern of  will not be included.
        /// Noted, this operation is time consuming.
        ///
        /// Path: MapObject
        ///
        /// x-coordinate of the mouse pointer.
        /// y-coordinate of the mouse pointer.
        /// The map objects selected by screen x and y coordinate.
        public System.Collections.Generic.IList<IMapObject> SelectObjects(uint x, uint y)
        {
            return mapExtension.SelectObjects(x, y);
        }

        ///
        /// Select the objects on the given rectangle.
        ///
        /// Path: MapObject
        ///
        /// The rectangle in which the selected objects are.
        /// The map objects selected by rectangle.
        public System.Collections.Generic.IList<IMapObject> SelectObjects(Windows.Foundation.Rect rect)
        {
            return mapExtension.SelectObjects(rect);
        }

        ///
        /// Converts a pixel coordinate to a geo coordinate.

        /// <seealso cref="GeoToPixel"/>
        /// <seealso cref="Development Map::ViewportToGeo"/>
        public IGeoCoordinates PixelToGeo(Windows.Foundation.Point pixelPoint)
        {
            return mapExtension.PixelToGeo(pixelPoint);
        }

        ///
        /// Converts a geo coordinate to a pixel coordinate.

        /// <seealso cref="PixelToGeo"/>
        /// <seealso cref="Development Map::GeoToViewport"/>
        public Windows.Foundation.Point GeoToPixel(IGeoCoordinates geoPoint)
        {
            return mapExtension.GeoToPixel(geoPoint);
        }

        ///
        /// Checks if given geo point could be transformed. The funciton checks if the given
        /// geo point is visible in the current map view or not. If the geo point is behind the map horizon the
        /// function returns   and set  paramenter to .
        /// Path: Nokia::Maps::GeoCoordinates


        /// Geo coorinates.
        public bool HasValidGeoCoordinates(IGeoCoordinates geoPoint)
        {
            return mapExtension.HasValidGeoCoordinates(geoPoint);
        }

        ///
        /// Cancels the current animation.
        ///
        /// This method cancels the current animation set by for example SetCenter or MoveTo. If there is no animation running, no effect will occur.
        public void CancelAnimation()
        {
            mapExtension.CancelAnimation();
        }

        ///
        /// Refreshes map out of image on the local disk cache.

        /// This method updates Development Map from local disk cache. If you make any changes on
        /// the local disk cache, call this method to reflect your changes to the map immediately.
        ///
        /// When the development map in the screen is not consistent with the data in the local
        /// disk cache, this method will help updating the development map immediately without waiting for
        /// tile fetch. For example, the development map cache (while the internal data structure is built up) at the data layer is
        /// different from the local disk cache, but you don't want to wait for tile fetch to be updated. The map data model of
        /// the development map is at the data layer whereas you can see the map on the screen as presentation layer. And between
        /// the presentation layer (map view on device screen) and the data layer (internal development map cache) there is local disk cache.
        ///
        /// Not all of functions for Development Map come with update functionality. Some functions like
        /// MapObject::Invalidate does the update, but others don't. Also if you call some
        /// function that trigger the network communication, it also triggers update of the map in local disk-cache.
        /// But there are some functions which don't come with the update functionality nor required to fetch a missing tile.
        /// For example, SetTrafficLayerEnabled does't come with the functionality
        /// because traffic layer configuration doesn't have any relation with network communication.
        /// So you would need this method to actually update the map on the local disk cache and therefore to get the new
        /// development map configuration. But if you want more finegrained control,
        /// there are some functions implemented in the common map for synchronization purpose.
        /// Nokia::Maps::MapExtension::Lock and
        /// Nokia::Maps::MapExtension::Unlock use synchronization mutex locks to disable any updates
        /// on the screen. If you do something on the local disk cache in between those two calls with Lock and Unlock,
        /// you should call this method UpdateFromDiskCache() to refresh the view.
        ///
        /// To sum up, this method doesn't update the screen immediately until it is called. This immediate
        /// update does not require network communication. What this method does is to update the screen with data in local
        /// image cache disk immediately (even without waiting for network communicationi or command queue pushup).
        /// If you don't need the update immediately, calling Invalidate and Lock/Unlock help batch up the
        /// updates for drawing of map tile.
        ///
        /// Basically, since you are using networking for getting the map data, there will be inherent time delay between
        /// the call and the map update incurred by the network communication.
        ///
        /// Noted that this operation itself nor its callback  should not be in a Synchronization Gap, which is defined with
        /// Nokia::Maps::MapExtension::Lock in the same thread. Calling this operation or its callbakck is in a
        /// synchronization gap may cause a deadlock. For example, when Lock is called from application thread,
        /// calling this operation from the same thread will cause a deadlock.
        public void UpdateFromDiskcache()
        {
            mapExtension.UpdateFromDiskcache();
        }

        ///
        /// Configures the given gesture for the given behavior.

        /// Path: MapGestureBehavior

        /// Path: MapGesture
        ///
        /// The gesture to be configured.
        /// The behavior of the gesture to be configured
        public void ConfigureGesture(MapGesture gesture, MapGestureBehavior behavior)
        {
            // Gesture configuration lives in the touch listener's Gesture, not in the engine.
            // Settings made here apply only to the gesture recognition owned by this wrapper.
            touchHandler.Gesture.ConfigureGesture(gesture, behavior);
        }

        ///
        /// Cancel the kinetic movement. If provided none, this API cancelled all the kinetic movement.
        public void CancelKineticEngine()
        {
            // Goes to the touch listener's gesture logic, not the engine. It affects only the
            // kinetic movement that gesture logic started.
            touchHandler.Gesture.CancelKineticEngine();
        }

        ///
        /// Returns the Map gesture behavior configuration for a gesture.
        ///
        /// Path: MapGestureBehavior
        ///
        /// The map gesture of interest
        /// The current configuration of the behavior of the gesture given in the parameter.
        public MapGestureBehavior GestureConfigured(MapGesture gesture)
        {
            // Reads from the same Gesture that ConfigureGesture writes to.
            return touchHandler.Gesture.GestureConfigured(gesture);
        }

        ///
        /// Selects the transit line to be visible on the map.

        /// Path: TransitLineInfo
        ///
        /// The reference to transitLineInfo
        public void SelectTransitLine(ITransitLineInfo transitLineInfo)
        {
            mapExtension.SelectTransitLine(transitLineInfo);
        }

        ///
        /// Shows the specified PIOs.

        /// If   is true, the PIOs of the given category are added to the rendered scene. When
        /// performing map engine operations (e.g. searching by position) on
        /// Nokia::Maps::MapExtension, then results from those PIO operations are automatically
        /// taken into account. If  is false, PIOs of the given category are deactivated
        /// according to the  argument. If  is
        /// Nokia::Maps::ResistanceMode::Remove, the PIO data for the given categories are
        /// removed from the resistance cache. The default  is
        /// Nokia::Maps::ResistanceMode::Disabled for every valid category.
        /// Passing an invalid Nokia::Maps::PoiCategory has no effect.
        ///
        /// If no persist is implemented, the shown PIOs are automatically removed also for the
        /// case application is shut down. The shown status for PIOs will be maintained only during
        /// the application lifecycle.
        ///
        /// When MapEngine related functions are used, the PIO categories are also included in the
        /// search context. The control of PIO visibility is separated from the MapEngine related
        /// functions. As it lives as unique entity a developer shall take this fact into notice and
        /// perform necessary adjustment if need be. For example shown PIOs could be included into
        /// SearchRequest when it is needed. Call ShowPoiCategory
        /// only if it is absolutely necessary because this API will trigger the item filtering and
        /// in turn the search could be slowed down. If it is unnecessary to use existing PIO related
        /// functions it is better solution to use  SearchRequest.
        ///
        /// See Nokia::Maps::PoiCategory for the supported Poi category values.
        ///
        /// Nokia Files Type PIO can be provisioned to PositioningResource for viewing
        /// in application. Please ensure to call this API with the correct value of PoiCategory to
        /// public search for getting such resource.
        ///
        /// Path: PoiCategory
        ///
        /// Determines whether Pois of this category are shown on map.
        /// The Poi category to show.
        public void ShowPoiCategory(PoiCategory category, bool visible)
        {
            mapExtension.ShowPoiCategory(category, visible);
        }

        ///
        /// Deselects the currently selected transit line.
        public void ClearTransitSelection()
        {
            mapExtension.ClearTransitSelection();
        }

        ///
        /// Converts zoom level  value to zoom scale value.

        /// Path: Nokia::Maps::Map
        ///
        /// Real number value to be converted to zoom scale value.
        /// The converted zoom scale value.
        /// <seealso cref="ZoomScaleToZoomLevel"/>
        /// <seealso cref="Nokia::Maps::Map::ZoomScale"/>
        /// <seealso cref="Nokia::Maps::Map::ZoomLevel"/>
        /// <seealso cref="Nokia::Maps::Map::MaxZoomLevel"/>
        /// <seealso cref="Nokia::Maps::Map::MinZoomLevel"/>
        /// <seealso cref="Nokia::Maps::Map::MaxZoomScale"/>
        /// <seealso cref="Nokia::Maps::Map::MinZoomScale"/>
        public int ZoomLevelToZoomScale(float zoomLevel)
        {
            return mapExtension.ZoomLevelToZoomScale(zoomLevel);
        }

        ///
        /// Converts zoom scale  value to zoom level value.

        /// Path: Nokia::Maps::Map
        ///
        /// The zoom scale to be converted to zoom level value.
        /// The converted zoom level value.
        /// <seealso cref="ZoomLevelToZoomScale"/>
        /// <seealso cref="Nokia::Maps::Map::ZoomScale"/>
        /// <seealso cref="Nokia::Maps::Map::ZoomLevel"/>
        /// <seealso cref="Nokia::Maps::Map::MaxZoomLevel"/>
        /// <seealso cref="Nokia::Maps::Map::MinZoomLevel"/>
        /// <seealso cref="Nokia::Maps::Map::MaxZoomScale"/>
        /// <seealso cref="Nokia::Maps::Map::MinZoomScale"/>
        public float ZoomScaleToZoomLevel(int zoomScale)
        {
            return mapExtension.ZoomScaleToZoomLevel(zoomScale);
        }

        ///
        /// Makes a request of re-drawing the map.
        public void Invalidate()
        {
            mapExtension.Invalidate();
        }

        ///
        /// Shows a route in map.

        /// NOTE: Once the applicaton shows the route, the app is obliged to hide it in the end thus not to pollute
        /// the development map resource.
        /// Path: MyRoute

        /// Path: Nokia::Maps::MapExtension
        ///
        /// The MyRoute to be shown.
        public void ShowMyRoute(IMyRoute myRoute)
        {
            mapExtension.ShowMyRoute(myRoute);
        }

        ///
        /// Hides a route in map.


        /// Path: Nokia::Maps::MyRoute
        ///
        /// The MyRoute to be hidden.
        public void HideMyRoute(IMyRoute myRoute)
        {
            mapExtension.HideMyRoute(myRoute);
        }

        ///
        /// Sets route overview for a commute route.

        /// As shown in an example below (from MapExtensionSample), the list of MyRoute objects are
        /// generated as output of MyRoute when CommuteOverview is set to CommuteOptimizationParameters.
        /// One of MyRoute objects in the list (usually first MyRoute object) are used to retrieve commute overview that
        /// has aggregated information about entire routes based on commute optimumize.
        /// The commute overview has a polyline that map the maximum area of the commute with associated commute quality.
        /// This overview can be retrieved using MyRoute::GetCommuteOverview.
        /// Once retrieved, the commute overview is visualized using this API, and then the application developer is responsible for
        /// hiding it from developmentmap with HideMyRouteCommuteOverview when it is no longer needed.
        /// The currently installed commute overview is replaced with the given commute overview. Also, as in ShowMyRoute
        /// (check its documentation if you need detailed descriptions for the method), this replacement is immediate yet visually effective
        /// only in the next map-update. Implicit map-update is called inside the method to deal with that issue.
        /// Note if the method continues to be interrupted with setting the commute overview repeatedly when the map is moving
        /// back and forth, you would need additional manual map-update (via Nokia::Maps::MapExtension::UpdateFromDiskcache) while
        /// it is being interrupted. Also note that space invested in the installed commute overview will be resleased
        /// only when the overview is explicitly hidden by calilng HideMyRouteCommuteOverview later.
        ///
        /// Path: CommuteOverView
        ///
        /// The Commute overview item to be shown.
        public void ShowMyRouteCommuteOverview(ICommuteOverview myRouteOverview)
        {
            mapExtension.ShowMyRouteCommuteOverview(myRouteOverview);
        }

        ///
        /// Sets the map center point

        /// This function moves the map center to the given location. If there's an ongoing animation
        /// (due to e.g. a call to MoveTo), the animation will be finished first before the new center
        /// point is set. If necessary, use CancelAnimation before calling this function.
        ///
        /// The Center function is deprecated in favor of
        /// MoveTo which is kept the function the main function to deal with transition.

        /// Path: GeoCoordinates
        ///
        /// The new center point location.
        /// <seealso cref="Map::TransformCenter"/>
        /// <seealso cref="MoveTo"/>
        /// <seealso cref="CancelAnimation"/>
        public IGeoCoordinates Center
        {
            // Center property getter
            get
            {
                // Each property getter reads the engine directly and each setter calls the
                // engine's put_ method. The wrapper caches nothing, so a read right after a write
                // returns whatever the engine reports at that moment.
                return mapExtension.Center;
            }
            // Center property setter
            set
            {
                // Setting goes through put_Center rather than a property setter on the engine. The
                // same pattern is used by every read-write property below.
                mapExtension.put_Center(value);
            }
        }

        ///
        /// Determines whether the rendered map contains a map scheme pertinent watermark.

        /// If set to true, a map scheme watermark will be displayed on the map.
        /// <seealso cref="Map::ConfigurationScheme"/>
        public bool WatermarkEnabled
        {
            // WatermarkEnabled property getter
            get
            {
                return mapExtension.WatermarkEnabled;
            }
            // WatermarkEnabled property setter
            set
            {
                mapExtension.put_WatermarkEnabled(value);
            }
        }

        ///
        /// The current view type of the map.

        /// The ViewType sets the technology view type of the map; current view is returned when accessed for reading.
        /// ViewType is also directly connected to Development Map::MinZoomScale, Development Map::MaxZoomScale, Development Map::MinZoomLevel, Development Map::MaxZoomLevel.
        /// Setting MinZoomScale, MaxZoomScale, MinZoomLevel or MaxZoomLevel will automatically set the
        /// ViewType to match the zoom boundary that was set if it did not match already.
        /// <seealso cref="Nokia::Maps::Map::MinZoomScale"/>
        /// <seealso cref="Nokia::Maps::Map::MaxZoomScale"/>
        /// <seealso cref="Nokia::Maps::Map::MinZoomLevel"/>
        /// <seealso cref="Nokia::Maps::Map::MaxZoomLevel"/>
        public ViewType ViewType
        {
            // ViewType property getter
            get
            {
                return mapExtension.ViewType;
            }
            // ViewType property setter
            set
            {
                mapExtension.put_ViewType(value);
            }
        }

        ///
        /// The current view area of the map.

        /// This property return both the dimension of the development map and the screen position of the Development Map area.
        public Windows.Foundation.Rect ViewArea
        {
            // ViewArea property getter
            get
            {
                return mapExtension.ViewArea;
            }
            // ViewArea property setter
            set
            {
                mapExtension.put_ViewArea(value);
            }
        }

        ///
        /// The level of detail to display on the map.
        public MapDetailLevel DetailLevel
        {
            // DetailLevel property getter
            get
            {
                return mapExtension.DetailLevel;
            }
            // DetailLevel property setter
            set
            {
                mapExtension.put_DetailLevel(value);
            }
        }

        ///
        /// Specifies if to show POIs on the development map.

        /// If true, Nokia POIs are shown, otherwise not.
        public bool LandmarksVisibility
        {
            // LandmarksVisibility property getter
            get
            {
                return mapExtension.LandmarksVisibility;
            }
            // LandmarksVisibility property setter
            set
            {
                mapExtension.put_LandmarksVisibility(value);
            }
        }

        ///
        /// Specifies whether the development map should be transit-optimized.

        /// Specifies whether the development map  should be transit-optimized. If set to true, the map shows transit
        /// topography (e.g. metro and subway lines and stops) more prominently than normal transit topography.

        /// <seealso cref="TransitLayerMode"/>
        public bool TransitLayerVisible
        {
            // TransitLayerVisible property getter
            get
            {
                return mapExtension.TransitLayerVisible;
            }
            // TransitLayerVisible property setter
            set
            {
                mapExtension.put_TransitLayerVisible(value);
            }
        }

        ///
        /// The type of transit layer (either paper or electronic).

        /// This enum specifies whether the transit layer should resemble a paper-like
        /// safaricolored map or electronic colored map.
        public TransitLayerMode TransitLayerMode
        {
            // TransitLayerMode property getter
            get
            {
                return mapExtension.TransitLayerMode;
            }
            // TransitLayerMode property setter
            set
            {
                mapExtension.put_TransitLayerMode(value);
            }
        }

        ///
        /// Configuration scheme for rest of the drawing components.
        public MapScheme ConfigurationScheme
        {
            // ConfigurationScheme property getter
            get
            {
                return mapExtension.ConfigurationScheme;
            }
            // ConfigurationScheme property setter
            set
            {
                mapExtension.put_ConfigurationScheme(value);
            }
        }

        ///
        /// Heading value of the map.
        ///
        /// Heading value refers to yaw angle of the map view / camera. Heading angle of zero will represent
        /// default direction which traditionally is towards north when perspective view is disabled. With perspective
        /// view the default direction depends on the zoom level. The initial values are fetched from a NOP file,
        /// see the utility NOP resource API MapExtension.GetHeadingDefaultValue.
        ///
        /// When set the value is wrapped into range of [0,360] degrees. When get the value it is always
        /// in range of [0,360] degrees. Giving negative input wraps it around so -1 -> 359, -90 -> 270 etc.
        public int Heading
        {
            // Heading property getter
            get
            {
                return mapExtension.Heading;
            }
            // Heading property setter
            set
            {
                // The value is forwarded as given. Any wrapping into degrees happens in the
                // engine.
                mapExtension.put_Heading(value);
            }
        }

        ///
        /// The maximum zoom scale allowed.

        /// If MaxZoomScale is set higher than current zoom scale, the map will be animated into a zoomed out position.
        /// The map cannot be zoomed into a higher value than set with MaxZoomScale: a call to GetZoomScale will return the set MaxZoomScale.
        ///
        /// The maximum development map view transition will be finished within 150ms and starting zoom scale immediately after
        /// setting if current zoom scale is bigger than the setting value. If both of maximum and minimum zoom scale are reset to value above 0,
        /// the view will be performed a more complex operation in driven by zoom scaleValueChangedEvent. But the transition will be completed within 500ms
        /// for higher performance consideration. In addition, this API returns immediately and the view transition completes in the non-blocking mode. As a consequence,
        /// the attribute MaxZoomScale of Map class can only guarantee to return the last value which is changed.
        ///
        /// Noting that since the zoom scale parameter is specific for technology, when a new technology domain (different from
        /// the previous one) is selected, the zoom scale parameter retains the corresponding value and value of linear or geometric
        /// 'progression zoom scale' will also be shifted respectively. This means that each technology retains it own zoom scale value
        /// so that when swiching back a technology its value will remain unchanged. Whenever Zoom Level is set to a value that
        /// exceeds the valid range of for example the currently active technology, it will either be clipped to the valid range (for Aerial and
        /// Road Terrain Background Image) or the technology will automatically change to another (for Hybrid meta technology --
        ///  ,
        /// ). Refer to Map::ViewType for technology selection details.
        ///
        /// When switching between Satellite and Hybrid technology types, the ViewType will automatically adjust the
        /// MinZoomScale to match the new technology following a certain "boundary" definition for Hybrid. To manually adjust the
        /// boundary between Satellite and Road technologies, programmer should check Map::ViewType and then
        /// use Map::SetMinZoomScale and Map::SetMaxZoomScale to specify the boundary.
        ///
        /// Views from the Satellite set will appear when the minzoom value reaches or exceeds 17 (or whatever
        /// value is specified as Hybrid's configurable boundary, which is kNoMetaZoomScaleBoundary by default) that defined for
        /// the meta view type of Hybrid.
        ///
        /// Views from the Map technology set will appear from minzoom value starting and up to 17
        /// (above the configurable boundary of Hybrid). Every time the technology changes from Satellite to Map or from Map
        /// to Satellite for the meta view type of Hybrid, MaxZoomScale will be adjusted to match the zoom level definition of
        /// the technology to be selected.
        ///
        /// If MaxZoomScale is set lower than the current zoom scale, the map will animate from current MaxZoomScale to the requested zoom scale instantly.
        ///
        /// The available values correspond to the zoom levels the development map has been prepared to as defined in MapScheme (detailed in guidebook).
        ///
        /// MaxZoomScale should be 250 or more. MaxZoomScale can also be set to 0
        /// as to limit the upper zoom bound with zoom level. Any MapObject / MapMarker (samely as screen)
        /// at map zoom scale not in the range [MinZoomScale, MaxZoomScale] will be invisible.
        ///
        /// For example, if the Zoom Scale value 4096000 corresponds to the zoom level 1, then at the
        /// initial config when Zoom Scale is set to the upper zoom boundary 4096000 (i.e. zoom level is set to 1), then the
        /// value of progwith 1.2 gives another possible valid Zoom Scale value, which means zoom scale 4915200
        ///which is more than the set value of 4096000 has been successfully set now.
        ///
        /// The map zoom level Map::MinZoomLevel can be used as an option if the there's
        /// no need to access the zoom scale parameter.
        /// <seealso cref="Nokia::Maps::Map::ViewType"/>
        public int MaxZoomScale
        {
            // MaxZoomScale property getter
            get
            {
                return mapExtension.MaxZoomScale;
            }
            // MaxZoomScale property setter
            set
            {
                mapExtension.put_MaxZoomScale(value);
            }
        }

        ///
        /// The minimum zoom scale allowed.

        /// The map cannot be zoomed to a lower value than set with MinZoomScale.
        /// Call to GetZoomScale will return MinZoomScale if the view is zoomed out past MinZoomScale.
        ///
        /// Further documentation on zoom scale behaviour can be found at MaxZoomScale
        /// and in user manual.
        ///
        /// Also note that setting both maximum and minimum zoom scale to zero, for example for instant zooming transition,
        /// has no effect and the API would just return without action. If you really want to set both to zero, you should
        /// set one of them to zero and the other one can be zero.
        ///
        /// MinZoomScale should be 250 or more. MinZoomScale can also be set to 0
        /// as to limit the lower zoom bound with zoom level. Any MapObject / MapMarker (samely as screen)
        /// at map zoom scale not in the range [MinZoomScale, MaxZoomScale] will be invisible.
        ///
        /// This action triggers also change in model view to its original transform when switched back.
        /// <seealso cref="Nokia::Maps::Map::ViewType"/>
        public int MinZoomScale
        {
            // MinZoomScale property getter
            get
            {
                return mapExtension.MinZoomScale;
            }
            // MinZoomScale property setter
            set
            {
                mapExtension.put_MinZoomScale(value);
            }
        }

        ///
        /// Pitch angle of the viewpoint in world space related to the ground plane

        /// Pitch angle is defined as the angle between viewpoint looking direction and the ground plane.
        ///
        /// Due to device specific performance issues on graphics, it will be calculated projection matrix and view matrix based on setting values. So difference may be occurred when get the values from .And we just calculate the view transformation essentially.
        /// This property is not notified.
        public int Pitch
        {
            // Pitch property getter
            get
            {
                return mapExtension.Pitch;
            }
            // Pitch property setter
            set
            {
                mapExtension.put_Pitch(value);
            }
        }

        ///
        /// The current zoom scale of the map

        /// This is an integer parameter with a dimensionless value representing the level of zoom.
        /// The higher the value of ZoomScale is, the more closer the user is to the earth and the
        /// more detailed the map becomes.
        ///
        /// Setting MinZoomScale/MaxZoomScale might have the side effect that ZoomScale will
        /// change to guarantee that ZoomScale does not violate the boundary.
        ///
        /// Further documentation on zoom scale behaviour can be found at MaxZoomScale
        /// and in user manual.
        /// <seealso cref="Map::MinZoomScale"/>
        /// <seealso cref="Map::MaxZoomScale"/>
        public int ZoomScale
        {
            // ZoomScale property getter
            get
            {
                return mapExtension.ZoomScale;
            }
            // ZoomScale property setter
            set
            {
                // ZoomScale, ZoomLevel and the min/max bounds all write to the same engine state.
                // Setting one may change what the others return.
                mapExtension.put_ZoomScale(value);
            }
        }

        ///
        /// Sets the current zoom level of the map

        /// A floating point number representing the new zoom level.
        /// When setting the Zoom Level with the value outside the range [MinZoomLevel, MaxZoomLevel],
        /// the map zoom level will be set to the value of MinZoomLevel or MaxZoomLevel.
        /// When setting the Zoom Level to the value which outside technology range,
        /// the map zoom level will be set to the value of nearest technology limit.
        ///
        /// When setting the map zoom level via ZoomLevel, the map will be transit to
        /// the new state immediately without any animation. However, setting the map zoom
        /// level is not an instant effect. In this function, the setting value will be queued
        /// and wait for consumed after the end of current frame. Meanwhile, 'ZoomLevel' got from
        /// the map does not reflect actual zoom level that will be used in next frame.
        ///
        /// This API will update zoom scale parameter in order to keep the consistency.
        ///
        /// When the Zoom Level value set is not an integer the gPro math library will round up/down to the closest integer
        /// and update the Zoom Scale parameter accordingly.
        /// <seealso cref="Map::MinZoomLevel"/>
        /// <seealso cref="Map::MaxZoomLevel"/>
        public float ZoomLevel
        {
            // ZoomLevel property getter
            get
            {
                return mapExtension.ZoomLevel;
            }
            // ZoomLevel property setter
            set
            {
                mapExtension.put_ZoomLevel(value);
            }
        }

        ///
        /// Sets the maximum zoom level allowed.

        /// The map cannot be zoomed to a higher value than set with MaxZoomLevel.
        /// Call to GetZoomLevel will return MaxZoomLevel if the view is zoomed past
        /// MaxZoomLevel.
        ///
        /// MaxZoomLevel value is bounded in range [1,19].
        ///
        /// When switching between Satellite and Hybrid technology types, the ViewType will automatically adjust the
        /// MinZoomScale to match the new technology following a certain "boundary" definition for Hybrid. To manually adjust the
        /// boundary between Satellite and Road technologies, programmer should check Map::ViewType
        /// and then use Map::SetMinZoomScale and Map::SetMaxZoomScale to specify the boundary.
        /// <seealso cref="Nokia::Maps::Map::ViewType"/>
        public float MaxZoomLevel
        {
            // MaxZoomLevel property getter
            get
            {
                return mapExtension.MaxZoomLevel;
            }
            // MaxZoomLevel property setter
            set
            {
                mapExtension.put_MaxZoomLevel(value);
            }
        }

        ///
        /// Sets the minimum zoom level allowed.

        /// The map cannot be zoomed to a lower value than set with MinZoomLevel.
        /// Call to GetZoomLevel will return MinZoomLevel if the view is zoomed past
        /// MinZoomLevel.
        ///
        /// MinZoomLevel value is bounded in range of [1.0f, 18.0f].
        ///
        /// When switching between Satellite and Hybrid technology types, the ViewType will automatically adjust the
        /// MinZoomScale to match the new technology following a certain "boundary" definition for Hybrid. To manually adjust the
        /// boundary between Satellite and Road technologies, programmer should check Map::ViewType
        /// and then use Map::SetMinZoomScale and Map::SetMaxZoomScale to specify the boundary.
        /// <seealso cref="Nokia::Maps::Map::ViewType"/>
        public float MinZoomLevel
        {
            // MinZoomLevel property getter
            get
            {
                return mapExtension.MinZoomLevel;
            }
            // MinZoomLevel property setter
            set
            {
                mapExtension.put_MinZoomLevel(value);
            }
        }

        ///
        /// transform coordinate of map center point

        /// This defines the transform center of the map which the map origin is projected.
        /// This value is pixel based.
        ///
        /// Changing the origin of transform center affects Map::Center in that its center
        /// coordinate will be change according to the new center coordinate and will the center
        /// of its rendered representation.
        /// <seealso cref="Map::Center"/>
        public Windows.Foundation.Point TransformCenter
        {
            // TransformCenter property getter
            get
            {
                return mapExtension.TransformCenter;
            }
            // TransformCenter property setter
            set
            {
                mapExtension.put_TransformCenter(value);
            }
        }

        ///
        /// The coverage of CydeNo QA covered data panoramic images.

        /// If true, the coverage is highlighted on the map.
        /// <seealso cref="Map::PanoramaStreetVisible"/>
        public bool PanoramaCoverageVisible
        {
            // PanoramaCoverageVisible property getter
            get
            {
                return mapExtension.PanoramaCoverageVisible;
            }
            // PanoramaCoverageVisible property setter
            set
            {
                mapExtension.put_PanoramaCoverageVisible(value);
            }
        }

        ///
        /// Highlight street that CydeNo QA has collected panoramic images.

        /// If true, the streets, which CydeNo QA collected panoramic images, are highlighted on the
        /// map.
        /// The highlight works with map schemes  and
        /// .
        /// <seealso cref="Map::PanoramaCoverageVisible"/>
        public bool PanoramaStreetVisible
        {
            // PanoramaStreetVisible property getter
            get
            {
                return mapExtension.PanoramaStreetVisible;
            }
            // PanoramaStreetVisible property setter
            set
            {
                mapExtension.put_PanoramaStreetVisible(value);
            }
        }

        ///
        /// Specifies the map update preference for the route guidance (off-route update performance optimization).
        ///
        /// Path: GuidanceUpdateMode
        public GuidanceUpdateMode GuidanceUpdateMode
        {
            // GuidanceUpdateMode property getter
            get
            {
                return mapExtension.GuidanceUpdateMode;
            }
            // GuidanceUpdateMode property setter
            set
            {
                mapExtension.put_GuidanceUpdateMode(value);
            }
        }

        ///
        /// Set the traffic info.

        /// If true, indicate the traffic info is displayed in map view.
        /// in the map view.
        ///
        /// Trafficinfo is incidence from TPEG.
        /// Please note that Traffic is now deprecated. For traffic rendering, TrafficLayer
        /// should be used. The map extension only handles transit to the new API. In addition, neither
        /// MapTrafficEvent nor MapTrafficDetailable has a public constructor thus
        /// they can not be created in a normal manner.
        public bool TrafficVisible
        {
            // TrafficVisible property getter
            get
            {
                return mapExtension.TrafficVisible;
            }
            // TrafficVisible property setter
            set
            {
                mapExtension.put_TrafficVisible(value);
            }
        }

        ///
        /// enable/disable animation of Maps.

        /// If true, the animation is enable. Otherwise, the animation attribute is disable.
        public bool FadingAnimations
        {
            // FadingAnimations property getter
            get
            {
                return mapExtension.FadingAnimations;
            }
            // FadingAnimations property setter
            set
            {
                mapExtension.put_FadingAnimations(value);
            }
        }

        ///
        /// Specifies the extruded building mode.

        /// If true, buildings are displayed as extruded.
        public bool ExtrudedBuildingsVisible
        {
            // ExtrudedBuildingsVisible property getter
            get
            {
                return mapExtension.ExtrudedBuildingsVisible;
            }
            // ExtrudedBuildingsVisible property setter
            set
            {
                mapExtension.put_ExtrudedBuildingsVisible(value);
            }
        }

        ///
        /// Controls if the traffic associated with a traffic layer should be rendered on the map.

        /// This setting doesn't actually update the map and automatically causes a screen update.
        /// If you want an update of the screen to take effect, call Nokia::Maps::MapExtension::UpdateFromDiskcache.
        /// If you want to have updates more finegrained, you can use Nokia::Maps::MapExtension::Lock and
        /// Nokia::Maps::MapExtension::Unlock in between which disables any updates of the screen. This method call
        /// will not actually update the map in the disk cache while it is in between the synchronization locks.
        /// So, you will have to call Nokia::Maps::MapExtension::UpdateFromDiskcache to update the data changed.
        /// But if you want to track traffic information in real-time, you should call only this API without other API set for
        /// traffic layer changes.
        ///
        /// Path: MapTrafficLayer
        ///
        /// Determines whether the traffic layer is shown on the map.
        /// The traffic layer to process.
        ///
        /// If the doesn't represent a valid traffic layer
        /// <seealso cref="Map::IsTrafficLayerEnabled"/>
        public void SetTrafficLayerEnabled(MapTrafficLayer layer, bool enabled)
        {
            mapExtension.SetTrafficLayerEnabled(layer, enabled);
        }

        ///
        /// Checks if the traffic associated with a traffic layer should be rendered on the map.

        /// Path: MapTrafficLayer
        ///
        /// The traffic layer.
        /// True, if the traffic layer is shown; otherwise false.
        /// <seealso cref="Map::SetTrafficLayerEnabled"/>
        public bool IsTrafficLayerEnabled(MapTrafficLayer layer)
        {
            return mapExtension.IsTrafficLayerEnabled(layer);
        }

        ///
        /// Whether the map has been invalidated or not.
        /// <remarks>Note that even though map has been invalidated, once called UpdateFromDiskCache, the screen is updated
        /// so that this property is off.</remarks>
        public bool IsInvalidated
        {
            get
            {
                // Read-only passthroughs. The wrapper has no state of its own for these values.
                return mapExtension.IsInvalidated;
            }
        }

        ///
        /// Whether the map is in animation or not.
        /// <remarks>A call to CancelAnimation will make this property false</remarks>
        public bool IsAnimating
        {
            get
            {
                return mapExtension.IsAnimating;
            }
        }

        ///
        /// The base map pixel density.
        public int PixelDensity
        {
            get
            {
                return mapExtension.PixelDensity;
            }
        }

        ///
        /// The pixel vertical coordinate value of the horizon.
        public int HorizonYCoordinate
        {
            get
            {
                return mapExtension.HorizonYCoordinate;
            }
        }

        ///
        /// Requests for a synchronization lock.

        /// Path:  thread_synchronization
        ///
        /// True when lock is acquired.
        /// <seealso cref="Unlock"/>
        /// <seealso cref="Nokia.NMAA::MapExtension::Unlock"/>
        /// <seealso cref="Lock"/>
        /// <seealso cref="Nokia.NMAA::MapExtension::Lock"/>
        public bool TryLock()
        {
            // Lock, TryLock and Unlock go straight to the engine's lock. Every successful Lock or
            // TryLock needs a matching Unlock on the same path, or later engine updates stay
            // blocked.
            return mapExtension.TryLock();
        }

        ///
        /// Requests for a synchronization lock.
        ///
        /// Path:  thread_synchronization
        ///
        /// <seealso cref="Unlock"/>
        /// <seealso cref="Nokia.NMAA::MapExtension::Unlock"/>
        /// <seealso cref="TryLock"/>
        /// <seealso cref="Nokia.NMAA::MapExtension::TryLock"/>
        public void Lock()
        {
            mapExtension.Lock();
        }

        ///
        /// Releases a synchronization lock.
        ///
        /// Path:  thread_synchronization
        ///
        /// <seealso cref="Lock"/>
        /// <seealso cref="Nokia.NMAA::MapExtension::Lock"/>
        /// <seealso cref="TryLock"/>
        /// <seealso cref="Nokia.NMAA::MapExtension::TryLock"/>
        public void Unlock()
        {
            mapExtension.Unlock();
        }

        ///
        /// Specifies the language of the map. The default map language is English.
        /// Referred the language names are corresponding to the language names defined in the MapExtension::Language.
        ///
        /// For example:
        /// MapExtension::Language = MapExtension::SupportedLanguages[0];
        ///
        /// This property is used to set the language of map. 
        /// The default map language is English. 
        /// Referred the language names are corresponding to the language names defined in the MapExtension::Language. 
        /// 
        /// For example: 
        /// MapExtension::Language = MapExtension::SupportedLanguages[0];
        /// <seealso cref="MapExtension::SupportedLanguages"/> 
        /// <seealso cref="Language"/> 
        public string Language
        {
            // Language property getter
            get
            {
                return mapExtension.Language;
            }
            // Language property setter
            set
            {
                mapExtension.put_Language(value);
            }
        }

        ///
        /// This member gives access the list of available languages.

        /// <seealso cref="MapExtension::Language"/> 
        public System.Collections.Generic.IList<string> SupportedLanguages
        {
            get
            {
                return mapExtension.SupportedLanguages;
            }
        }
        
        ///
        /// The PanTriggered is fired when the edge of viewport exceeds some threshold while initial map dragging<ref refid="mapHandling"/> gesture.
        /// In other words, the event is fired when the map dragging threshold is satisfied, and thus it is fired only once for the very first map drag.
        /// This event is not present in freestyle mode.
        ///
        /// Path: Nokia::Maps::Gesture
        ///
        /// The event sender
        /// The event arguments
        /// <seealso cref="Gesture.PanTriggered"/>
        public event System.EventHandler<MapPanEventArgs> MapPanTriggered;
        // Event handler to convert map extension internal event into public SDK API event
        protected void mapExtWrapper_PanTriggered(Gesture sender, MapPanEventArgs args)
        {
            // A null event means nobody subscribed, and then nothing is raised. The args object
            // from the gesture is passed on as is. The same pattern is used by every forwarding
            // handler below.
            if (MapPanTriggered != null)
            {
                MapPanTriggered(this, args);
            }
        }

        ///
        /// The PinchTriggered is fired when user pinches outward or inward on the screen.
        ///
        /// Path: Nokia::Maps::Gesture
        ///
        /// The event sender
        /// The event arguments
        /// <seealso cref="Gesture.PinchTriggered"/>
        public event System.EventHandler<MapPinchEventArgs> MapPinchTriggered;
        // Event handler to convert map extension internal event into public SDK API event
        protected void mapExtWrapper_PinchTriggered(Gesture sender, MapPinchEventArgs args)
        {
            if (MapPinchTriggered != null)
            {
                MapPinchTriggered(this, args);
            }
        }

        ///
        /// The FlickTriggered is fired when user performs short "flick" gesture while the map dragging gesture is enabled.
        ///
        /// When no kinetic effect is provided, this event will be fired after map is moved.
        /// Path: Nokia::Maps::Gesture
        ///
        /// The event sender
        /// The event arguments
        /// <seealso cref="Gesture.FlickTriggered"/>
        public event System.EventHandler<MapFlickEventArgs> MapFlickTriggered;
        // Event handler to convert map extension internal event into public SDK API event
        protected void mapExtWrapper_FlickTriggered(Gesture sender, MapFlickEventArgs args)
        {
            if (MapFlickTriggered != null)
            {
                MapFlickTriggered(this, args);
            }
        }

        ///
        /// The TapTriggered is fired for single tap gesture.
        ///
        /// Path: Nokia::Maps::Gesture
        ///
        /// The event sender
        /// The event arguments
        /// <seealso cref="Gesture.TapTriggered"/>
        public event System.EventHandler<MapTapEventArgs> MapTapTriggered;
        // Event handler to convert map extension internal event into public SDK API event
        protected void mapExtWrapper_TapTriggered(Gesture sender, MapTapEventArgs args)
        {
            if (MapTapTriggered != null)
            {
                MapTapTriggered(this, args);
            }
        }

        ///
        /// The DoubleTapTriggered is fired for double-tap gesture.
        ///
        /// Path: Nokia::Maps::Gesture
        ///
        /// The event sender
        /// The event arguments
        /// <seealso cref="Gesture.DoubleTapTriggered"/>
        public event System.EventHandler<MapDoubleTapEventArgs> MapDoubleTapTriggered;
        // Event handler to convert map extension internal event into public SDK API event
        protected void mapExtWrapper_DoubleTapTriggered(Gesture sender, MapDoubleTapEventArgs args)
        {
            if (MapDoubleTapTriggered != null)
            {
                MapDoubleTapTriggered(this, args);
            }
        }

        ///
        /// The TouchAndHoldTriggered is fired for long tap gesture.
        ///
        /// Path: Nokia::Maps::Gesture
        ///
        /// The event sender
        /// The event arguments
        /// <seealso cref="Gesture.TouchAndHoldTriggered"/>
        public event System.EventHandler<MapTouchAndHoldEventArgs> MapTouchAndHoldTriggered;
        // Event handler to convert map extension internal event into public SDK API event
        protected void mapExtWrapper_TouchAndHoldTriggered(Gesture sender, MapTouchAndHoldEventArgs args)
        {
            if (MapTouchAndHoldTriggered != null)
            {
                MapTouchAndHoldTriggered(this, args);
            }
        }

        ///
        /// The TwoFingerTapTriggered is fired for two-finger-tap gesture.
        ///
        /// Path: Nokia::Maps::Gesture
        ///
        /// The event sender
        /// The event arguments
        /// <seealso cref="Gesture.TwoFingerTapTriggered"/>
        public event System.EventHandler<MapTwoFingerTapEventArgs> MapTwoFingerTapTriggered;
        // Event handler to convert map extension internal event into public SDK API event
        protected void mapExtWrapper_TwoFingerTapTriggered(Gesture sender, MapTwoFingerTapEventArgs args)
        {
            if (MapTwoFingerTapTriggered != null)
            {
                MapTwoFingerTapTriggered(this, args);
            }
        }

        ///
        /// The TwoFingerActiveTriggered is fired when two fingers are used.
        ///
        ///
        /// Please be aware the behaviour of SDK2.5 and above version is as below:
        ///
        /// *  will be causing the TwoFingerActiveTriggered to be fired after
        /// the use of map panning or pinching gesture. For suppressing such callback's firing, you will need to
        /// use the  library instead.
        /// Path: Nokia::Maps::Gesture
        ///
        /// The event sender
        /// The event arguments
        /// <seealso cref="Gesture.TwoFingerActiveTriggered"/> 
        /// <seealso cref="NaturalMapGesture"/>
        public event System.EventHandler<MapTwoFingerActiveEventArgs> MapTwoFingerActiveTriggered;
        // Event handler to convert map extension internal event into public SDK API event
        protected void mapExtWrapper_TwoFingerActiveTriggered(Gesture sender, MapTwoFingerActiveEventArgs args)
        {
            if (MapTwoFingerActiveTriggered != null)
            {
                MapTwoFingerActiveTriggered(this, args);
            }
        }

        ///
        /// The GestureEndedTriggered is fired when the user releases all touches after any gesture is performed on the map.
        ///
        /// Path: Nokia::Maps::Gesture
        ///
        /// The event sender
        /// The event arguments
        /// <seealso cref="Gesture.GestureEnded"/>
        public event System.EventHandler<System.EventArgs> MapGestureEnded;
        // Event handler to convert map extension internal event into public SDK API event
        protected void mapExtWrapper_GestureEnded()
        {
            if (MapGestureEnded != null)
            {
                // The gesture's end notification has no arguments, so a fresh empty EventArgs is
                // created for every raise.
                MapGestureEnded(this, new System.EventArgs());
            }
        }

        ///
        /// Event that happens (on gesture handler) when touch events are called on the area of the map.
        public event System.EventHandler<TouchFrameOnMapEventArgs> TouchFrameOnMapReported;
        // Event handler for on touch frame on map reported event
        internal void onTouchFrameOnMapReported(int timeStamp, System.Windows.Input.TouchPointCollection touchPoints)
        {
            // Called by the touch listener, which is why it is internal and not hooked in the
            // constructor. A new args object wraps the timestamp and touch points of each frame.
            if (TouchFrameOnMapReported != null)
            {
                TouchFrameOnMapReported(this, new TouchFrameOnMapEventArgs(timeStamp, touchPoints));
            }
        }

        ///////////////////////////////
        // MapExtension wrap methods //
        ///////////////////////////////
        ///
        ///  Indicates whether map gestures using enhanced logic should be used instead of the built-in ones in the
        ///  MapExtensionWrapper library. The gesture recognition behind this flag are a superset of the built-in gestures,
        ///  provide more stability with MapExtensionWrapper library.
        ///  
        ///  See the MapExtensionWrapper documentation for a more detailed description of differences between the gesture recognition
        ///  logic behind this flag and Windows Phone's built-in gesture recognition. 
        ///  true when enhanced gestures should be used; false when the native Maps controls' standard gesture recognition is wanted.
        public bool UsingEnhancedGestures
        {
            get
            {
                // The flag is kept by the touch listener. Reading or writing it has no effect on
                // the engine itself.
                return touchHandler.UsingEnhancedGestures;
            }
            set
            {
                touchHandler.UsingEnhancedGestures = value;
            }
        }

        ///////////////////////////////
        // IDisposable Despositioner //
        ///////////////////////////////
        /// 
        /// Unregister all event handlers and release the touch handler
        /// 
        public void Dispose()
        {
            // Guards against a second call. Repeated Dispose calls do nothing after the first one
            // has completed.
            if (!this.isDisposed)
            {
                // unregister all event handlers (good practice although maybe not necessary as part of disposal)
                mapExtension.PropertyChanged -= mapExtWrapper_PropertyChanged;
                // Gesture handlers are removed while touchHandler and its Gesture are still alive.
                // Removing them after touchHandler.Dispose would touch a disposed object.
                touchHandler.Gesture.PanTriggered -= mapExtWrapper_PanTriggered;
                touchHandler.Gesture.PinchTriggered -= mapExtWrapper_PinchTriggered;
                touchHandler.Gesture.FlickTriggered -= mapExtWrapper_FlickTriggered;
                touchHandler.Gesture.TapTriggered -= mapExtWrapper_TapTriggered;
                touchHandler.Gesture.DoubleTapTriggered -= mapExtWrapper_DoubleTapTriggered;
                touchHandler.Gesture.TouchAndHoldTriggered -= mapExtWrapper_TouchAndHoldTriggered;
                touchHandler.Gesture.TwoFingerTapTriggered -= mapExtWrapper_TwoFingerTapTriggered;
                touchHandler.Gesture.TwoFingerActiveTriggered -= mapExtWrapper_TwoFingerActiveTriggered;
                touchHandler.Gesture.GestureEnded -= mapExtWrapper_GestureEnded;

                // AnimationDone is unhooked like PropertyChanged, so after Dispose no engine
                // notification reaches this wrapper's events.
                mapExtension.AnimationDone -= mapExtWrapper_AnimationDone;

                // dispose touch data handler (and the Gesture contained therein)
                touchHandler.Dispose();

                // Set last, so an exception part way through leaves the flag false and a later
                // Dispose runs the unhooking again.
                isDisposed = true;
            }
        }

        ///////////////////
        // member fields //
        ///////////////////
        private MapExtension mapExtension;
        /// <summary>
        /// Owned by this wrapper and disposed in Dispose. mapExtension is created here too, but
        /// Dispose only unhooks it.
        /// </summary>
        private RawTouchListener touchHandler;
        private bool isDisposed;

        ///
        /// Fired when the map extension reports that an animation is done.
        public event EmptyEventHandler AnimationDone;

        // Forwards the map extension animation done notification
        internal void mapExtWrapper_AnimationDone() {
            // AnimationDone uses a parameterless delegate, so subscribers get no sender or args.
            if (AnimationDone != null) {
                AnimationDone();
            }
        }

        ///
        /// Fired when the map extension forwards a property change notification.
        public event PropertyChangedHandler PropertyChanged;

        /// Happens when MapExtension forwards a property change notification.
        /// Name of the changed property.
        internal void mapExtWrapper_PropertyChanged(string propname) {
            // The engine passes only the property name. The event carries just that string on to
            // subscribers.
            if (PropertyChanged != null) {
                PropertyChanged(propname);
            }
        }
    }
}

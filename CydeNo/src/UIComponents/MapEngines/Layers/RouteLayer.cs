#define MANEUVER_ANIMATIONS

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Microsoft.Phone.Maps.Controls;
using CydeNo.OneWorld;
using CydeNo.Services.Entities.Place;
using CydeNo.Extensions;
using CydeNo.UIComponents.Routes;
using AppLayers = CydeNo.UIComponents.MapEngines.NMAA.AppLayers;
using Color = Windows.UI.Color;
using System.Device.Location;
using Services = CydeNo.Services;

namespace CydeNo.UIComponents.MapEngines.Layers
{
    /// <summary>
    /// route layer.
    /// </summary>
    class RouteLayer : Layer
    {
        #region Fields

        private const int MaxManeuverMarkerZoomLevel = 13;
        private readonly ManagedMapExtension mapExtension;
        private readonly EnablerSettings enablerSettings;
        private ManagedMapRoute mapRoute;
        private ManagedRoute route;
        private RouteFlagData startFlagData;
        private RouteFlagData endFlagData;
        private ILayer embeddedRouteLayer; 
        #endregion

        #region Constructor
        /// <summary>
        /// Creates new instance of RouteLayer.
        /// </summary>
        /// <param name="mapExtension">The MapExtension</param>
        /// <param name="settings">The enabler settings</param>
        public RouteLayer(ManagedMapExtension mapExtension, EnablerSettings settings)
        {
            this.mapExtension = mapExtension;
            this.enablerSettings = settings;
        } 
        #endregion

        #region Properties

        /// <summary>
        /// Routes color with 100% alpha
        /// </summary>
        public static System.Windows.Media.Color RouteColor
        {
            get
            {
                return System.Windows.Media.Color.FromArgb(255, 0x00, 0x66, 0xFF);
            }
        }
        /// <summary>
        /// The active route.
        /// </summary>
        public ManagedRoute Route
        {
            get { return route; }
            set
            {
                if (value == null)
                {
                    RemoveManeuverMarkers();
                    RemoveCurrentRoute();
                    route = null;
                    return;
                }

                if (route == null || !route.Equals(value))
                {
                    RemoveManeuverMarkers();
                    RemoveCurrentRoute();
                    route = value;
                    AddCurrentRoute();
                }
            }
        }

        /// <summary>
        /// The start search result object.
        /// </summary>
        public SearchResult Start
        {
            get
            {
                if (startFlagData != null)
                {
                    return startFlagData.SearchResult;
                }

                return null;
            }

            set
            {
                if (startFlagData == null)
                {
                    startFlagData = new RouteFlagData(
                        new AppResourceImageDataProvider(new Uri("/CydeNo;component/Images/Routing/directions_start_map.png", UriKind.Relative)), 
                        value, 
                        enablerSettings)
                        {
                            Type = RouteFlagData.FlagType.Start,
                            ZIndex = 300
                        };
                }

                SetFlagData(value, ref startFlagData);
            }
        }

        /// <summary>
        /// The end search result object.
        /// </summary>
        public SearchResult End
        {
            get
            {
                if (endFlagData != null)
                {
                    return endFlagData.SearchResult;
                }

                return null;
            }

            set
            {
                if (value != null && endFlagData == null)
                {
                    endFlagData = new RouteFlagData(
                        new AppResourceImageDataProvider(new Uri("/CydeNo;component/Images/Routing/directions_finish_map.png", UriKind.Relative)), 
                        value, 
                        enablerSettings)
                    {
                        Type = RouteFlagData.FlagType.End,
                        ZIndex = 200
                    };
                }

                SetFlagData(value, ref endFlagData);
            }
        }

        private ILayer MapRouteLayer
        {
            get
            {
                if (embeddedRouteLayer == null && Services::MapService.Current.MapControl != null)
                {
                    embeddedRouteLayer = AppLayers.MapRouteLayer;
                }

                return embeddedRouteLayer;
            }
        } 
        #endregion

        #region Methods
        /// <summary>
        /// Zoom to show the hole route 
        /// </summary>
        public void ZoomToRoute()
        {
            if (Route == null)
            {
                return;
            }
            
            LocationRectangle boundingBox = Route.BoundingBox;

            bool isShortRoute = false;
            if (boundingBox != null)
            {
                if (Start != null && End != null && Start.Location != null && End.Location != null)
                {
                    isShortRoute = IsShortRoute(
                        Start.Location.Latitude,
                        Start.Location.Longitude,
                        End.Location.Latitude,
                        End.Location.Longitude);
                }
                else
                {
                    isShortRoute = IsShortRoute(
                        boundingBox.North,
                        boundingBox.West,
                        boundingBox.South,
                        boundingBox.East);
                }
            }

            if (isShortRoute)
            {
                Thickness boundingMargin = MapControl.DefaultMargins;
                boundingMargin.Bottom += Services::MapService.Current.MapControl.HiddenMapMarginBottom;

                LocationRectangle boundingRectangle = Services::Helper.CreateBoundingRectangle(
                    Route.BoundingBox.North,
                    Route.BoundingBox.West,
                    Route.BoundingBox.South,
                    Route.BoundingBox.East);

                Services::MapService.Current.MapControl.SetView(MapAnimationKind.Parabolic, boundingRectangle, boundingMargin);
            }
            else
            {
                GeoCoordinate geocoor = Start != null && Start.Location != null ? Start.Location : Route.Maneuvers.First().GeoCoordinates;
                Services::MapService.Current.MapControl.SetView(MapAnimationKind.None, geocoor);
            }
        }

        /// <summary>
        /// Finds maneuver data based on maneur object.
        /// </summary>
        /// <param name="maneuver">maneuver.</param>
        /// <param name="anyLayer">Search maneuver from any layer</param>
        /// <returns>maneuver data.</returns>
        public RouteFlagData GetMarkerData(ManagedManeuver maneuver, bool anyLayer = true)
        {
            RouteFlagData data = GetMarkerData(maneuver, this);
            if (data == null)
            {
                if (!anyLayer)
                {
                    return null;
                }

                data = GetMarkerData(maneuver, MapRouteLayer);
            }

            return data;
        }

        /// <summary>
        /// Finds maneuver data based on search result.
        /// </summary>
        /// <param name="waypoint">waypoint.</param>
        /// <returns>maneuver data.</returns>
        public RouteFlagData GetMarkerData(SearchResult waypoint)
        {
            if (waypoint != null)
            {
                if (waypoint.Equals(Start))
                {
                    return startFlagData;
                }

                if (waypoint.Equals(End))
                {
                    return endFlagData;
                }
            }

            return null;
        }

        public void Clear()
        {
            Route = null;
            MapObjects.Clear();
            Start = null;
            End = null;

            if (MapRouteLayer != null)
            {
                MapRouteLayer.MapObjects.Clear();
            }
        }

        private static RouteFlagData GetMarkerData(ManagedManeuver maneuver, ILayer layer)
        {
            if (maneuver == null || layer == null)
            {
                return null;
            }

            MapObjectCollection markers = layer.MapObjects;

            foreach (IMapObject o in markers)
            {
                RouteFlagData item = o as RouteFlagData;

                if (item != null && item.Maneuver != null && item.Maneuver.RoadName == maneuver.RoadName &&
                    item.Maneuver.NextRoadName == maneuver.NextRoadName &&
                    Math.Abs(item.Maneuver.GeoCoordinates.Latitude - maneuver.GeoCoordinates.Latitude) < 0.1 &&
                    Math.Abs(item.Maneuver.GeoCoordinates.Longitude - maneuver.GeoCoordinates.Longitude) < 0.1)
                {
                    return item;
                }
            }

            return null;
        }

        private bool IsShortRoute(double top, double left, double bottom, double right)
        {
            return Math.Abs(Math.Round(top, 4) - Math.Round(bottom, 4)) > 0 || Math.Abs(Math.Round(left, 4) - Math.Round(right, 4)) > 0;
        }

        private bool IsInLayer(RouteFlagData data)
        {
            MapObjectCollection markers = MapObjects;
            return markers != null && markers.Contains(data);
        }

        private void SetFlagData(SearchResult wayPoint, ref RouteFlagData currentFlagData, ManagedManeuver maneuver = null, ManagedManeuver nextManeuver = null)
        {
            if (wayPoint == null)
            {
                if (currentFlagData != null)
                {
                    MapObjects.Remove(currentFlagData);
                    currentFlagData = null;
                }

                return;
            }

            if (currentFlagData == null)
            {
                return;
            }

            SearchResult flagDataResult = currentFlagData.SearchResult;

            // check if old markerdata which have other routepoint is still in this layer, if not create new markerdata
            if (!IsInLayer(currentFlagData) || !wayPoint.Equals(flagDataResult))
            {
                var imageData = currentFlagData.MarkerImage.ImageData as RasterImageData;

                if (imageData == null)
                {
                    return;
                }

                MapObjects.Remove(currentFlagData);
                RouteFlagData newFlagData = new RouteFlagData(imageData.GetData(), wayPoint, enablerSettings)
                {
                    Type = currentFlagData.Type,
                    Maneuver = maneuver,
                    NextManeuver = nextManeuver,
                    ZIndex = currentFlagData.ZIndex
                };

                MapObjects.Add(newFlagData);

                currentFlagData = newFlagData;
            }
            else
            {
                currentFlagData.SearchResult = wayPoint;
                currentFlagData.Maneuver = maneuver;
                currentFlagData.NextManeuver = nextManeuver;
            }
        }

        private void RemoveManeuverMarkers()
        {
            var markers = MapObjects;

            if (MapRouteLayer != null)
            {
                MapRouteLayer.MapObjects.Clear();
            }

            RouteFlagData[] items = markers.OfType<RouteFlagData>().Where(data => data.Type == RouteFlagData.FlagType.Flag).ToArray();
            for (int i = 0; i < items.Count(); ++i)
            {
                MapObjects.Remove(items[i]);
            }
        }

        private void RemoveCurrentRoute()
        {
            // remove existing route
            if (mapRoute != null && MapRouteLayer != null)
            {
                RemoveManeuverMarkers();
                mapExtension.RemoveMapObject(mapRoute);
            }

            mapRoute = null;

            Services::MapService.Current.MapControl.ZoomLevelChanged -= OnMapControlZoomLevelChanged;
        }

        private void AddCurrentRoute()
        {
            if (route == null)
            {
                return;
            }

            Services::MapService.Current.MapControl.ZoomLevelChanged -= OnMapControlZoomLevelChanged;
            Services::MapService.Current.MapControl.ZoomLevelChanged += OnMapControlZoomLevelChanged;

            // set up route
            mapRoute = new ManagedMapRoute
            {
                Color = Color.FromArgb(RouteColor.A, RouteColor.R, RouteColor.G, RouteColor.B),
                Route = route,
                ZIndex = 0
            };

            mapExtension.AddMapObject(mapRoute);

#if MANEUVER_ANIMATIONS
            // set up maneuver markers
            var list = route.Maneuvers.ToList();

            for (int i = 0; i < list.Count; i++)
            {
                ManagedManeuver maneuver = list[i];
                ManagedManeuver nextManeuver = i + 1 < list.Count ? list[i + 1] : null;
                ManagedManeuver previouseManeuver = i - 1 >= 0 ? list[i - 1] : null;

                switch (maneuver.ActionId)
                {
                    case ManagedActionId.Departure:

                        // only show departure once
                        if (i != 0)
                        {
                            continue;
                        }

                        SetFlagData(Start, ref startFlagData, maneuver, nextManeuver);
                        break;

                    case ManagedActionId.Arrival:
                        SetFlagData(End, ref endFlagData, maneuver, null);
                        if (previouseManeuver != null && previouseManeuver.ActionId == ManagedActionId.Station)
                        {
                            TransitMarkerData arrivalMarkerData = new TransitMarkerData(maneuver, nextManeuver, previouseManeuver, enablerSettings);
                            if (arrivalMarkerData.MarkerImage.ImageData != null)
                            {
                                MapObjects.Add(arrivalMarkerData);
                            }
                        }
                        break;

                    case ManagedActionId.Station:
                        TransitMarkerData markerData = new TransitMarkerData(maneuver, nextManeuver, previouseManeuver, enablerSettings);
                        if (markerData.MarkerImage.ImageData != null)
                        {
                            MapObjects.Add(markerData);
                        }

                        break;

                    case ManagedActionId.Maneuver:
                    default:
                        if (previouseManeuver != null && (previouseManeuver.ActionId == ManagedActionId.Station))
                        {
                            TransitMarkerData transitMarkerData = new TransitMarkerData(maneuver, nextManeuver, previouseManeuver, enablerSettings);
                            if (transitMarkerData.MarkerImage.ImageData != null)
                            {
                                MapObjects.Add(transitMarkerData);
                            }
                        }

                        // add maneuver where the user should perform next action
                        ManeuverMarker maneuverMarker = new ManeuverMarker(maneuver, enablerSettings)
                        {
                            NextManeuver = nextManeuver
                        };

                        MapRouteLayer.MapObjects.Add(maneuverMarker);

                        break;
                }
            } 
#endif
        }

        #endregion

        #region Event Handlers

        private void OnMapControlZoomLevelChanged(object sender, OneWorld.MapZoomLevelChangedEventArgs args)
        {
            if (MapRouteLayer == null)
            {
                return;
            }

            MapRouteLayer.IsVisible = args.Zoom >= MaxManeuverMarkerZoomLevel;
        }

        #endregion
    }
}

using CydeNo.Extensions;
using CydeNo.OneWorld;
using CydeNo.Services;
using CydeNo.UIComponents.Helper;
using CydeNo.UIComponents.Routes;
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace CydeNo.UIProcess.Converters
{
    /// <summary>
    /// A simple converter which transforms a distance (in meters) to string, using
    /// the <see cref="DistanceValueConverter"/>.
    /// </summary>
    public class ManeuverDistanceConverter : IValueConverter
    {
        /// <summary>
        /// Shared by every instance and built once, so it keeps the distance settings read when the
        /// type is first used.
        /// </summary>
        private static readonly DistanceValueConverter DistanceValueConverter;

        static ManeuverDistanceConverter()
        {
            // The first use of this converter needs the map service and its control to exist
            // already, or the type initializer throws and the type stays unusable.
            var settings = MapService.Current.MapControl.Settings;
            DistanceValueConverter = new DistanceValueConverter(settings);
            // The cache is static and never cleared here, so element lengths persist across routes
            // keyed only by element Id.
            RouteElementsDistances = new Dictionary<string, double>();
        }

        /// <summary>
        /// Dictionary holding Id -> route element length mapping.
        /// </summary>
        public static Dictionary<string, double> RouteElementsDistances
        {
            // The setter is public, so callers can swap or reset the cache; replacing it with null
            // makes the transit path throw and fall back to the normal calculation.
            get;
            set;
        }


        /// <summary>
        /// Converts a distance to string
        /// </summary>
        /// <param name="value">
        /// Value produced by the binding source.
        /// </param>
        /// <param name="targetType">
        /// The type of the binding target property.
        /// </param>
        /// <param name="parameter">
        /// The converter parameter to use.
        /// </param>
        /// <param name="culture">
        /// The culture to use in the converter.
        /// </param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is
        /// used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            UIManeuver maneuverCollection = value as UIManeuver;
            int distance = 0;

            if (maneuverCollection != null)
            {
                // Transit routes mix walking and transit legs, so their distance is measured from
                // geometry instead of the maneuver's own value.
                if (IsTransitRoute(maneuverCollection.Route))
                {
                    try
                    {
                        // Any failure in the transit calculation, such as an element with an empty
                        // Id, falls back to the plain per-maneuver distance instead of failing the
                        // binding.
                        distance = CalculateDistancesTransit(maneuverCollection, distance);
                    }
                    catch (Exception)
                    {
                        distance = CalculateDistancesNormal(maneuverCollection, distance);
                    }
                }
                else
                {
                    distance = CalculateDistancesNormal(maneuverCollection, distance);
                }
            }

            // Zero or negative distances, including a value that is not a UIManeuver, show no text
            // at all.
            if (distance <= 0)
            {
                return String.Empty;
            }
            // The distance is passed in whole meters; the transit result is truncated, not
            // rounded.
            return DistanceValueConverter.Convert(distance, targetType, false, culture);
        }

        /// <summary>
        /// Should not be called.
        /// </summary>
        /// <param name="value">Value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">A converter parameter.</param>
        /// <param name="culture">The culture info.</param>
        /// <returns>Nothing</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        /// <summary>
        /// Calculates the distance of the route for non-transit routes. 
        /// If the current maneuver is the end point maneuver, its own DistanceFromPreviousManeuver is used;
        /// otherwise the DistanceFromPreviousManeuver of the next maneuver is used.
        /// </summary>
        /// <param name="maneuverCollection">The maneuver collection.</param>
        /// <param name="distance">The distance.</param>
        /// <returns></returns>
        private static int CalculateDistancesNormal(UIManeuver maneuverCollection, int distance)
        {
            // check if end point maneuver
            if (DirectionsHelper.IsEndPtManeuver(maneuverCollection.CurrentManeuver, maneuverCollection.PreviousManeuver) && maneuverCollection.CurrentManeuver != null)
            {
                // The end maneuver has no next maneuver, so its own leg length is shown.
                distance = maneuverCollection.CurrentManeuver.DistanceFromPreviousManeuver;
            }
            else if (maneuverCollection.NextManeuver != null)
            {
                // Other rows show the length of the leg that leads to the next maneuver.
                distance = maneuverCollection.NextManeuver.DistanceFromPreviousManeuver;
            }

            return distance;
        }

        /// <summary>
        /// Calculates the distance of the route (for transit routes).
        /// The algorithm is mainly different from the one above because:
        /// a) station maneuvers are not to be considered while calculating distances
        /// b) transit routes are mixed with walk and transit, that is why it's harder to use method above.
        /// </summary>
        private int CalculateDistancesTransit(UIManeuver maneuverCollection, int distance)
        {
            // check if end point maneuver
            if (DirectionsHelper.IsEndPtManeuver(maneuverCollection.CurrentManeuver, maneuverCollection.PreviousManeuver) && maneuverCollection.CurrentManeuver != null)
            {
                // The truncation drops the fraction, so 152.9 meters becomes 152.
                distance = (int)GetDistanceFromPreviousManeuver(maneuverCollection.Route, maneuverCollection.CurrentManeuver);
            }
            else if (maneuverCollection.NextManeuver != null)
            {
                distance = (int)GetDistanceFromPreviousManeuver(maneuverCollection.Route, maneuverCollection.NextManeuver);
            }

            return distance;
        }

        /// <summary>
        /// Get distance in meters from the previous maneuver
        /// </summary>
        /// <param name="route">Route in which GetDistanceFromPreviousManeuver will calculate the length.</param>
        /// <param name="currentManeuver">Maneuver that is used to calculate the length.</param>
        /// <returns>
        /// Distance in meters (or 0 if error has occured).
        /// </returns>
        private double GetDistanceFromPreviousManeuver(ManagedRoute route, ManagedManeuver currentManeuver)
        {
            if ((IsTransitRoute(route)))
            {
                int maneuverIndex = route.GetManeuverIndex(currentManeuver);
                // The first maneuver has no predecessor, so it keeps 0 and shows nothing.
                if (maneuverIndex > 0)
                {
                    double distance = GetDistanceFromStartForManeuver(route, currentManeuver);
                    // Station maneuvers are skipped, so a leg that passes stations is measured
                    // from the last non-station maneuver.
                    double previousManeuverDistance = GetDistanceFromStartForManeuver(route, GetPreviousNonStationManeuver(route, currentManeuver));

                    // For example, 1,250 meters from the start minus 900 meters for the previous
                    // maneuver gives 350.
                    return distance - previousManeuverDistance;
                }
            }

            return 0;
        }

        /// <summary>
        /// Gets the previous non-station maneuver
        /// </summary>
        /// <param name="route">The ManagedRoute</param>
        /// <param name="currentManeuver">The maneuver that is used to find its neighbours</param>
        /// <returns>Finds and returns previous non-station maneuver.</returns>
        private ManagedManeuver GetPreviousNonStationManeuver(ManagedRoute route, ManagedManeuver currentManeuver)
        {
            var maneuversCollection = route.Maneuvers.ToList();
            var maneuverIndex = route.GetManeuverIndex(currentManeuver);
            // Walks backwards so the nearest preceding non-station maneuver wins.
            for (var i = maneuverIndex - 1; i >= 0; i--)
            {
                if (maneuversCollection[i].ActionId != ManagedActionId.Station)
                {
                    return maneuversCollection[i];
                }
            }
            // only stations precede the current maneuver, so return the one right before it.
            return maneuversCollection[maneuverIndex - 1];
        }


        /// <summary>
        /// Calculates the distance from the start of the route to the given maneuver.
        /// </summary>
        /// <param name="route">The center route</param>
        /// <param name="maneuver">The maneuver that is used for calculating the distances</param>
        /// <returns>Distance in meters</returns>
        private double GetDistanceFromStartForManeuver(ManagedRoute route, ManagedManeuver maneuver)
        {
            var routeElements = route.RouteElements.ToList();
            // Throws if the maneuver has no route elements; the caller catches this and falls
            // back.
            var element = maneuver.RouteElements.First();
            // When the element is not found this is -1, so the transit loop adds nothing and the
            // other loop adds only the first element.
            var elementIndex = GetRouteElementIndex(routeElements, element);

            double distance = 0;

            // A transit maneuver counts elements before its first element; any other maneuver also
            // counts its first element.
            if (IsTransitManeuver(maneuver))
            {
                for (var i = 0; i < elementIndex; i++)
                {
                    // An empty Id cannot key the cache, so the whole calculation is abandoned.
                    if (String.IsNullOrEmpty(routeElements[i].Id))
                    {
                        throw new ArgumentException("RouteElement.Id can't be null");
                    }
                    if (RouteElementsDistances.ContainsKey(routeElements[i].Id))
                    {
                        distance += RouteElementsDistances[routeElements[i].Id];
                    }
                    else
                    {
                        var elDistance = DirectionsHelper.GetDistanceFromGeometry(routeElements[i].Geometry.ToList());
                        // Caches the geometry length so later rows on the same route avoid
                        // recomputing it.
                        RouteElementsDistances.Add(routeElements[i].Id, elDistance);
                        distance += elDistance;
                    }
                }
            }
            else
            {
                for (var i = 0; i <= elementIndex; i++)
                {
                    if (String.IsNullOrEmpty(routeElements[i].Id))
                    {
                        throw new ArgumentException("RouteElement.Id can't be null");
                    }
                    if (RouteElementsDistances.ContainsKey(routeElements[i].Id))
                    {
                        distance += RouteElementsDistances[routeElements[i].Id];
                    }
                    else
                    {
                        var elDistance = DirectionsHelper.GetDistanceFromGeometry(routeElements[i].Geometry.ToList());
                        RouteElementsDistances.Add(routeElements[i].Id, elDistance);
                        distance += elDistance;
                    }
                }
            }

            return distance;
        }

        /// <summary>
        /// Determines whether Route's elements contains at least one route element that is Transit.
        /// </summary>
        /// <param name="route"> Route.</param>
        /// <returns>
        ///   <c>true</c> if at least one RouteElement's elementType is Public transit in the route; otherwise, <c>false</c>.
        /// </returns>
        private bool IsTransitRoute(ManagedRoute route)
        {
            if (route != null)
            {
                return route.RouteElements.Any(x => x.ElementType == ManagedRouteElementType.PublicTransit);
            }
            return false;
        }

        /// <summary>
        /// Determines whether the maneuver contains at least one route element that is transit.
        /// </summary>
        /// <param name="maneuver">The maneuver to check</param>
        /// <returns>
        ///   <c>true</c> if at least one RouteElement's elementType is Public transit in the maneuver; otherwise, <c>false</c>.
        /// </returns>
        private bool IsTransitManeuver(ManagedManeuver maneuver)
        {
            if (maneuver != null)
            {
                return maneuver.RouteElements.Any(x => x.ElementType == ManagedRouteElementType.PublicTransit);
            }
            return false;
        }

        /// <summary>
        /// Returns the index of <paramref name="searchedElement" /> in the given list of <paramref name="routeElements"/>
        /// </summary>
        /// <param name="routeElements">List of elements to search in</param>
        /// <param name="searchedElement">Element we want to find the index of</param>
        /// <returns>
        /// Index of <paramref name="searchedElement"/> in the <paramref name="routeElements"/>, -1 otherwise.
        /// </returns>
        /// <exception cref="System.ArgumentException">RouteElement.Id can't be null</exception>
        private int GetRouteElementIndex(IList<ManagedRouteElement> routeElements, ManagedRouteElement searchedElement)
        {
            if (routeElements != null)
            {
                for (var i = 0; i < routeElements.Count; i++)
                {
                    if (String.IsNullOrEmpty(routeElements[i].Id))
                    {
                        throw new ArgumentException("RouteElement.Id can't be null");
                    }
                    if (routeElements[i].Id == searchedElement.Id)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }
    }
}

/*
 * Shows the route-avoidance flags from the route settings service in a preview control, and saves
 * and restores those settings through a string-keyed state dictionary. SaveStateTo writes the
 * route type and six allow flags under fixed keys. LoadStateFrom reads each key back, passing the
 * service's current value as the default, and writes the results into the service. It then calls
 * UpdateSettings so the control shows the restored flags.
 */
using Drive.Controls.Interfaces;
using Drive.Presenters.Controls.Interfaces;
using Drive.Services.Interfaces;
using Drive.Utils;
using Nokia.CALTATO;
using System;
using System.Collections.Generic;

namespace Drive.Presenters.Controls
{
    public class RouteOptionsPreviewPresenter : IRouteOptionsPreviewPresenter
    {
        /// <summary>
        /// SaveStateTo and LoadStateFrom both use these keys, so renaming one makes values saved
        /// under the old key unreadable.
        /// </summary>
        private const String ROUTE_TYPE_KEY = "RouteOptions.RouteType";
        private const String FERRY_KEY = "RouteOptions.Ferry";
        private const String MOTORWAY_KEY = "RouteOptions.Motorway";
        private const String RAIL_FERRY_KEY = "RouteOptions.RailFerry";
        private const String TOLL_ROAD_KEY = "RouteOptions.TollRoad";
        private const String TUNNELL_KEY = "RouteOptions.Tunnell";
        private const String UNPAVED_ROAD_KEY = "RouteOptions.UnpavedRoad";
        private IRouteOptionsPreview control;
        private IRouteSettingsService routeSettings;

        public RouteOptionsPreviewPresenter(IRouteOptionsPreview control)
        {
            this.control = control;
            // The service is fetched once here, and every later read and write in this presenter
            // goes through this reference.
            this.routeSettings = ApplicationContext.Services.RouteSettings;
        }

        /// <summary>
        /// Pushes the six allow flags to the control; the route type is saved and restored but
        /// never passed to the control.
        /// </summary>
        public void UpdateSettings()
        {
            control.SetFerriesState(routeSettings.AllowFerries);
            control.SetHighwaysState(routeSettings.AllowMotorways);
            control.SetRailFerriesState(routeSettings.AllowRailFerries);
            control.SetTollroadsState(routeSettings.AllowTollRoads);
            control.SetTunnelsState(routeSettings.AllowTunnels);
            control.SetUnpavedRoadsState(routeSettings.AllowUnpavedRoads);
        }

        public void SaveStateTo(IDictionary<String, object> state)
        {
            // The route type is stored as an int, and LoadStateFrom casts it back to TRouteType.
            state[ROUTE_TYPE_KEY] = (int)routeSettings.RouteType;
            state[FERRY_KEY] = routeSettings.AllowFerries;
            state[MOTORWAY_KEY] = routeSettings.AllowMotorways;
            state[RAIL_FERRY_KEY] = routeSettings.AllowRailFerries;
            state[TOLL_ROAD_KEY] = routeSettings.AllowTollRoads;
            state[TUNNELL_KEY] = routeSettings.AllowTunnels;
            state[UNPAVED_ROAD_KEY] = routeSettings.AllowUnpavedRoads;
        }

        public void LoadStateFrom(IDictionary<String, object> state)
        {
            // The default is passed as an int so it has the same type as the stored value; for
            // example, a stored 2 is cast back to the TRouteType whose value is 2.
            int current = (int)routeSettings.RouteType;
            routeSettings.RouteType = (TRouteType)PageStateHelper.GetValueOrDefault(state, ROUTE_TYPE_KEY, current);

            routeSettings.AllowFerries = PageStateHelper.GetValueOrDefault(state, FERRY_KEY, routeSettings.AllowFerries);
            routeSettings.AllowMotorways = PageStateHelper.GetValueOrDefault(state, MOTORWAY_KEY, routeSettings.AllowMotorways);
            routeSettings.AllowRailFerries = PageStateHelper.GetValueOrDefault(state, RAIL_FERRY_KEY, routeSettings.AllowRailFerries);
            routeSettings.AllowTollRoads = PageStateHelper.GetValueOrDefault(state, TOLL_ROAD_KEY, routeSettings.AllowTollRoads);
            routeSettings.AllowTunnels = PageStateHelper.GetValueOrDefault(state, TUNNELL_KEY, routeSettings.AllowTunnels);
            routeSettings.AllowUnpavedRoads = PageStateHelper.GetValueOrDefault(state, UNPAVED_ROAD_KEY, routeSettings.AllowUnpavedRoads);

            // Runs after every value has been written to the service, so the control reads the
            // restored values rather than the old ones.
            UpdateSettings();
        }
    }
}

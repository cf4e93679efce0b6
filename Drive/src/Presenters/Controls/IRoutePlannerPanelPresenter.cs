/*
 * Route planner panel contract. It moves between RoutePlannerPlanningState values, loads
 * destinations, saves and restores state through a dictionary and follows the host page's
 * navigation. Callers set PreRouteCalculation and CustomNavigationPageLaunch to run their own
 * code, and listen for maximize, minimize and state-change events. CanGoBack lets a caller test
 * before calling GoBack.
 */
using System;
using System.Collections.Generic;
using Drive.Entities;
using Drive.Resources;
using Nokia.CALTATO;
using System.Windows.Navigation;

namespace Drive.Presenters.Controls
{
    /// <summary>
    /// No explicit values: DestinationBrowser is 0 and ReverseGeoCodingPosition is 4.
    /// </summary>
    public enum RoutePlannerPlanningState { DestinationBrowser, RoutePreview, RouteCalculation, RoutePreviewNoLicense, ReverseGeoCodingPosition }

    public interface IRoutePlannerPanelPresenter
    {
        Action PreRouteCalculation { get; set; }
        /// <summary>
        /// Receives the IMapRoute so a caller can open its own navigation page for that route.
        /// </summary>
        Action<IMapRoute> CustomNavigationPageLaunch { get; set; }

        event EventHandler RoutePanelMaximized;
        event EventHandler RoutePanelMinimized;
        /// <summary>
        /// Carries RoutePlannerPlanningEventArgs, while the maximize and minimize events are plain
        /// EventHandler.
        /// </summary>
        event EventHandler<RoutePlannerPlanningEventArgs> PlanningStateChanged;

        bool FavoritesChanged { get; }
        bool IsPickFromMapOnly { get; set; }
        RoutePlannerPlanningState CurrentPlanningState { get; }

        bool CanGoBack();
        void GoBack();
        void GoToState(RoutePlannerPlanningState newState);
        /// <summary>
        /// removeRoute defaults to true when omitted.
        /// </summary>
        void CleanMap(bool removeRoute = true);
        /// <summary>
        /// selectedDestinationIndex is an index into the destinations array.
        /// </summary>
        void LoadDestination(Destination[] destinations, int selectedDestinationIndex, bool routePreviewMode);
        /// <summary>
        /// destinationBrowserAnimation defaults to Animation.None.
        /// </summary>
        void LoadStateFrom(IDictionary<string, object> state, Animation destinationBrowserAnimation = Animation.None);
        void OnNavigatedFromPage();
        /// <summary>
        /// Takes the navigation args and three flags from the host page: return from tombstoning,
        /// limited route info, and a new page instance.
        /// </summary>
        void OnNavigatedToPage(NavigationEventArgs args, bool comingFromTombstoning, bool showLimitedRouteInfo, bool isNewPageInstance);
        void SaveStateTo(IDictionary<string, object> state);
        void Terminate();

        void Maximize();

        void Minimize();
        /// <summary>
        /// Defaults to Animation.PanToTarget, unlike the other animation parameters here, which
        /// default to None.
        /// </summary>
        void AdjustZoom(Animation animation = Animation.PanToTarget);
    }
}

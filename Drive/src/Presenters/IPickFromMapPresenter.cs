/*
 * Pick-from-map contract. It receives the route planner panel presenter through a write-only
 * setter and exposes two hooks typed like that presenter's PreRouteCalculation and
 * CustomNavigationPageLaunch. It follows page navigation with a state dictionary and can be reset
 * or terminated. Listening for picks is started and stopped by separate calls, and favourite icons
 * can be attached. PickedFromMap and Reseted report outcomes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Navigation;
using Nokia.CALTATO;
using Drive.Entities;
using Drive.Presenters.Controls;
using Drive.Presenters.Controls.Interfaces;

namespace Drive.Presenters
{
    public interface IPickFromMapPresenter
    {
        Action<IMapRoute> RoutePlannerCustomNavigationPageLaunch { get; set; }
        Action RoutePlannerPreRouteCalculation { get; set; }
        
        bool IsActive { get; }
        IRoutePlannerPanelPresenter RoutePlannerPanelPresenter { set; }
        void LoadNonPickedDestination(Destination newDestination);
        void Terminate();
        /// <summary>
        /// preserveMapRoute defaults to false when omitted.
        /// </summary>
        void Reset(bool preserveMapRoute = false);
        /// <summary>
        /// Takes the state dictionary along with the navigation args and the tombstoning and
        /// new-instance flags.
        /// </summary>
        void NavigatedToPage(IDictionary<string, object> state, NavigationEventArgs args, bool comingFromTombstoning, bool isNewPageInstance);
        void NavigatedFromPage();

        /// <summary>
        /// The caller passes the action as a parameter.
        /// </summary>
        void HandleGoBackRoutine(Action CannotGoBackAction);

        event EventHandler Reseted;

        void StartListeningPickFromMap();
        void StopListeningPickFromMap();

        void AttachFavoriteIconsPresenter(IFavoriteIconsPresenter presenter);

        event EventHandler<PickFromMapEventArgs> PickedFromMap;
    }
}

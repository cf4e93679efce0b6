using System.Runtime.Serialization;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents;
using CydeNo.UIComponents.ExpCompHeaders;
using CydeNo.UIComponents.Routes;

namespace CydeNo.Navigation
{
    /// <summary>
    /// Message for the directions page: the two ends of the route, the route options and the
    /// state of the page's list.
    /// </summary>
    [DataContract(Name = "DirectionsNavigationMessage")]
    public class DirectionsNavigationMessage : MapListNavigationMessage
    {
        public DirectionsNavigationMessage(NavigationMessageType type, SearchResult endPlace, RouteOptions options, ExpandableComponentData expandableComponentData)
            : this(type, endPlace, options, null, expandableComponentData)
        {
        }

        /// <summary>
        /// A message without a start leaves the start to the page (My Position where known).
        /// </summary>
        public DirectionsNavigationMessage(NavigationMessageType type, SearchResult endPlace, RouteOptions options = null, SearchResult startPlace = null, ExpandableComponentData expandableComponentData = null)
            : this(type, endPlace, options, true, startPlace, expandableComponentData, ExpCompHeaderControl.HeaderState.Ready, null)
        {
        }

        /// <summary>
        /// Page state: recalculateRoute false lets the page reuse the routes it has cached.
        /// </summary>
        public DirectionsNavigationMessage(NavigationMessageType type, SearchResult endPlace, RouteOptions options, bool recalculateRoute, SearchResult startPlace, ExpandableComponentData expandableComponentData, ExpCompHeaderControl.HeaderState headerState, string headerText)
            : base(type, null, expandableComponentData)
        {
            EndPlace = endPlace;
            StartPlace = startPlace;
            Options = options;
            RecalculateRoute = recalculateRoute;
            HeaderState = headerState;
            HeaderText = headerText;
        }

        [DataMember(Name = "endplace")]
        public SearchResult EndPlace { get; set; }

        [DataMember(Name = "startplace")]
        public SearchResult StartPlace { get; set; }

        [DataMember(Name = "routeoptions")]
        public RouteOptions Options { get; set; }

        [DataMember(Name = "recalculateroute")]
        public bool RecalculateRoute { get; set; }

        [DataMember(Name = "headerstate")]
        public ExpCompHeaderControl.HeaderState HeaderState { get; set; }

        [DataMember(Name = "headertext")]
        public string HeaderText { get; set; }

        /// <summary>
        /// Set once the user was told that positioning is off, so the page does not ask again.
        /// </summary>
        [IgnoreDataMember]
        public bool IsLocationDisabledHandled { get; set; }
    }
}

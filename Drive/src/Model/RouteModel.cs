using System.Collections;
using System.Collections.Generic;

namespace Drive.Model
{
    using Nokia.CALTATO;
    using Drive.Services.Interfaces;

    /// <summary>
    /// Every GetEnumerator call returns a new enumerator over the route, so enumerations
    /// do not share a cursor position.
    /// </summary>
    public class RouteModel : IEnumerable
    {
        readonly IRoute route;
        readonly ITrafficService trafficService;

        public RouteModel(IRoute route, ITrafficService trafficService)
        {
            this.route = route;
            this.trafficService = trafficService;
        }

        public IEnumerator GetEnumerator()
        {
            return new RouteEnumerator(route, trafficService);
        }
    }
}

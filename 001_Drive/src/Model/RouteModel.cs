using System.Collections;
using System.Collections.Generic;

namespace Drive.Model
{
    using Nokia.CALTATO;
    using Drive.Services.Interfaces;

    /// <summary>
    /// Every GetEnumerator call returns the same enumerator created in the constructor, so all
    /// enumerations share one cursor position.
    /// </summary>
    public class RouteModel : IEnumerable
    {
        readonly IEnumerator enumerator;

        public RouteModel(IRoute route, ITrafficService trafficService)
        {
            enumerator = new RouteEnumerator(route, trafficService);
        }

        public IEnumerator GetEnumerator()
        {
            return enumerator;
        }
    }
}

using System.Runtime.InteropServices.WindowsRuntime;

namespace CydeNo.Extensions
{
    /// <summary>
    /// Represents the road data of a route element.
    /// </summary>
    public class ManagedRoadElement
    {
        /// <summary>
        /// A live view over the native road element; nothing is cached.
        /// </summary>
        private readonly Nokia.CALTATO.IRoadElement roadElement;

        internal ManagedRoadElement(Nokia.CALTATO.IRoadElement roadElement)
        {
            this.roadElement = roadElement;
        }

        /// <summary>
        /// Gets the expected average speed on the road element.
        /// </summary>
        public int AverageSpeed
        {
            get { return this.roadElement.AverageSpeed; }
        }

        /// <summary>
        /// Gets the Form of way of road element, if it is known.
        /// </summary>
        public ManagedFormOfWay Form
        {
            get { return (ManagedFormOfWay)this.roadElement.Form; }
        }

        /// <summary>
        /// Gets whether this road element is intended for pedestrians.
        /// </summary>
        public bool IsPedestrian
        {
            get { return this.roadElement.IsPedestrian; }
        }

        /// <summary>
        /// Gets whether this road element loads in a flyover/underpass.
        /// </summary>
        public bool IsPlural
        {
            // Per the summary, true means the element lies on a flyover or underpass; PluralType
            // gives which kind.
            get { return this.roadElement.IsPlural; }
        }

        /// <summary>
        /// Gets the number of lanes on the road element.
        /// </summary>
        public int NumberOfLanes
        {
            get { return this.roadElement.NumberOfLanes; }
        }

        /// <summary>
        /// Gets the Plurality (flyover/underpass type) of the road element, if it is known.
        /// </summary>
        public ManagedPlural PluralType
        {
            get { return (ManagedPlural)this.roadElement.PluralType; }
        }

        /// <summary>
        /// Gets the road name of the road element.
        /// </summary>
        public string RoadName
        {
            get { return this.roadElement.RoadName; }
        }

        /// <summary>
        /// Gets the route name if defined.
        /// </summary>
        public string RouteName
        {
            get { return this.roadElement.RouteName; }
        }

        /// <summary>
        /// Gets the speed limit.
        /// </summary>
        public double SpeedLimit
        {
            // Returned as double, although the other speed values are int.
            get { return this.roadElement.SpeedLimit; }
        }

        /// <summary>
        /// Returns whether the specified boolean attribute is true for this road element.
        /// </summary>
        /// <param name="attrib">One of the boolean road element attributes.</param>
        /// <returns>true or false, whether the specified boolean attribute is true for this road element.</returns>
        public bool GetAttribute(ManagedRoadElementAttribute attrib)
        {
            // Relies on an implicit conversion from the managed enum to the native one, so the two
            // enums must keep matching values.
            Nokia.CALTATO.RoadElementAttribute nattrib = (Nokia.CALTATO.RoadElementAttribute)attrib;
            return this.roadElement.GetAttribute(nattrib);
        }
    }
}

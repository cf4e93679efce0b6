/*
 * Read-only wrapper over an IMapMatchedLocation. Most values pass straight through, Road is
 * wrapped in a new ManagedRoadElement on every read, and Time is cast to int. Only assembly code
 * can construct one, and it keeps no state beyond the wrapped reference.
 */
using Nokia.CALTATO;

namespace CydeNo.Extensions
{
    public class ManagedMapMatchedLocation
    {
        private readonly IMapMatchedLocation matchedLocation;
        internal ManagedMapMatchedLocation(IMapMatchedLocation matchedLocation)
        {
            this.matchedLocation = matchedLocation;
        }

        public double Course
        {
            get { return matchedLocation.Course; }
        }

        public double HorizontalAccuracy
        {
            get { return matchedLocation.HorizontalAccuracy; }
        }

        public bool IsOnStreet
        {
            get { return matchedLocation.IsOnStreet; }
        }

        public double Latitude
        {
            get { return matchedLocation.Latitude; }
        }

        public double Longitude
        {
            get { return matchedLocation.Longitude; }
        }

        public int MapMatchFitness
        {
            get { return matchedLocation.MapMatchFitness; }
        }

        public int PositionType
        {
            get { return matchedLocation.PositionType; }
        }

        public ManagedRoadElement Road 
        {
            // Two reads return distinct ManagedRoadElement objects, so reference equality between
            // them is false.
            get { return new ManagedRoadElement(matchedLocation.Road); }
        }

        public double Speed
        {
            get { return matchedLocation.Speed; }
        }

        public int Time
        {
            get { return (int)matchedLocation.Time; }
        }

        public double VerticalAccuracy
        {
            get { return matchedLocation.VerticalAccuracy; }
        }
    }
}

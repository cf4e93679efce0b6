/*
 * Holds an immutable pairing of a traffic incident category and severity, set once in the
 * constructor, as produced by TrafficIconConverter's hash table.
 */
namespace Drive.Entities
{
    public class CategorySeverityTuple
    {
        private readonly TrafficIncidentCategory _category;
        private readonly TrafficIncidentSeverity _severity;

        public CategorySeverityTuple(TrafficIncidentCategory category, TrafficIncidentSeverity severity)
        {
            _category = category;
            _severity = severity;
        }

        public TrafficIncidentCategory Category
        {
            get { return _category; }
        }

        public TrafficIncidentSeverity Severity
        {
            get { return _severity; }
        }
    }
}

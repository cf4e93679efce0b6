using System.Windows.Media;

namespace Drive.Entities
{
    public class DirectionItemModel
    {
        /// <summary>
        /// time from the start of the route. Ex: "01:30".
        /// </summary>
        public string TimeFromStart { get; set; }

        /// <summary>
        /// Distance from the start of the route in the current direction. Ex: "25 km".
        /// </summary>
        public string DistanceFromStart { get; set; }

        /// <summary>
        /// The title of the item. Ex: the turn direction or road segment end.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The subtitle of the item. Ex: "Take Autostrada A12W", or "Arco di Tito Menley SP".
        /// </summary>
        public string SubTitle { get; set; }

        /// <summary>
        /// The Traffic Incident Severity of the turn direction
        /// </summary>
        public TrafficIncidentSeverity TrafficSeverity { get; set; }

        /// <summary>
        /// The image for the direction item, usually the turn.
        /// </summary>
        public ImageSource Image { get; set; }

        /// <summary>
        /// Marks the first item in the direction list.
        /// </summary>
        public bool IsFirst { get; set; }
    }
}

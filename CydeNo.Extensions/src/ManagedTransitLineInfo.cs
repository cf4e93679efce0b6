using Windows.UI;

using Nokia.CALTATO;


namespace CydeNo.Extensions
{
    /// <summary>
    /// Read-only view of a native transit line; SystemInfo builds a new wrapper on every read.
    /// </summary>
    public class ManagedTransitLineInfo
    {
        private readonly ITransitLineInfo transitLineInfo;

        internal ManagedTransitLineInfo(ITransitLineInfo transitLineInfo)
        {
            this.transitLineInfo = transitLineInfo;
        }

        /// <summary>
        /// Gets additional information about the line.
        /// </summary>
        public ManagedTransitLineAttribute Attributes
        {
            get { return (ManagedTransitLineAttribute)transitLineInfo.Attributes; }
        }

        /// <summary>
        /// Gets the line display color.
        /// </summary>
        public Color Color
        {
            get { return transitLineInfo.Color; }
        }

        /// <summary>
        /// If available, gets the informal name for the line.
        /// </summary>
        public string InformalName
        {
            get { return transitLineInfo.InformalName; }
        }

        /// <summary>
        /// Gets the agency-provided official name for the line.
        /// </summary>
        public string OfficialName
        {
            get { return transitLineInfo.OfficialName; }
        }

        /// <summary>
        /// If available, gets the commonly known or short name for the line.
        /// </summary>
        public string ShortName
        {
            get { return transitLineInfo.ShortName; }
        }

        /// <summary>
        /// Gets additional information about the transit system that owns the line.
        /// </summary>
        public ManagedTransitSystemInfo SystemInfo
        {
            // A new wrapper is made on every read, so results should be cached if they are
            // compared by reference.
            get { return new ManagedTransitSystemInfo(transitLineInfo.SystemInfo); }
        }

        /// <summary>
        /// Gets the transit type for the line.
        /// </summary>
        public ManagedTransitType TransitType
        {
            get { return (ManagedTransitType)transitLineInfo.TransitType; }
        }
    }
}

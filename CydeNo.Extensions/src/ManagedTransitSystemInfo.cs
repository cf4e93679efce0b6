using Nokia.CALTATO;

namespace CydeNo.Extensions
{
    /// <summary>
    /// Read-only view of a native transit system; logo and hours properties make new wrappers on
    /// every read.
    /// </summary>
    public class ManagedTransitSystemInfo
    {
        private readonly ITransitSystemInfo transitSystemInfo;

        internal ManagedTransitSystemInfo(ITransitSystemInfo transitSystemInfo)
        {
            this.transitSystemInfo = transitSystemInfo;
        }

        /// <summary>
        /// Gets the operating hours for bicycles on a particular transit system.
        /// </summary>
        public ManagedOperatingHours BicycleHours
        {
            // A new wrapper is made on every read.
            get { return new ManagedOperatingHours(transitSystemInfo.BicycleHours); }
        }

        /// <summary>
        /// Gets the company's informal name.
        /// </summary>
        public string CompanyInformalName
        {
            get { return transitSystemInfo.CompanyInformalName; }
        }

        /// <summary>
        /// Gets the company logo.
        /// </summary>
        public ManagedIcon CompanyLogo
        {
            // A new ManagedIcon wrapper is made on every read; the same applies to
            // SystemAccessLogo and SystemLogo.
            get { return new ManagedIcon(transitSystemInfo.CompanyLogo); }
        }

        /// <summary>
        /// Gets the company's official name.
        /// </summary>
        public string CompanyOfficialName
        {
            get { return transitSystemInfo.CompanyOfficialName; }
        }

        /// <summary>
        /// Gets the company phone number.
        /// </summary>
        public string CompanyPhone
        {
            get { return transitSystemInfo.CompanyPhone; }
        }

        /// <summary>
        /// Gets the company's route planner URL.
        /// </summary>
        public string CompanyRoutePlannerUrl
        {
            // The URL string is returned as the engine gives it; this class does no parsing or
            // checking.
            get { return transitSystemInfo.CompanyRoutePlannerUrl; }
        }

        /// <summary>
        /// Gets the company's schedule URL.
        /// </summary>
        public string CompanyScheduleUrl
        {
            get { return transitSystemInfo.CompanyScheduleUrl; }
        }

        /// <summary>
        /// Gets the company's short name.
        /// </summary>
        public string CompanyShortName
        {
            get { return transitSystemInfo.CompanyShortName; }
        }

        /// <summary>
        /// Gets the company's website URL.
        /// </summary>
        public string CompanyWebsiteUrl
        {
            get { return transitSystemInfo.CompanyWebsiteUrl; }
        }

        /// <summary>
        /// Gets the system access logo.
        /// </summary>
        public ManagedIcon SystemAccessLogo
        {
            get { return new ManagedIcon(transitSystemInfo.SystemAccessLogo); }
        }

        /// <summary>
        /// Gets the transit system's informal name.
        /// </summary>
        public string SystemInformalName
        {
            get { return transitSystemInfo.SystemInformalName; }
        }

        /// <summary>
        /// Gets the transit system logo.
        /// </summary>
        public ManagedIcon SystemLogo
        {
            get { return new ManagedIcon(transitSystemInfo.SystemLogo); }
        }

        /// <summary>
        /// Gets the transit system's official name.
        /// </summary>
        public string SystemOfficialName
        {
            get { return transitSystemInfo.SystemOfficialName; }
        }

        /// <summary>
        /// Gets the transit system's short name.
        /// </summary>
        public string SystemShortName
        {
            get { return transitSystemInfo.SystemShortName; }
        }

        /// <summary>
        /// Gets the transit system's website URL.
        /// </summary>
        public string SystemWebsiteUrl
        {
            get { return transitSystemInfo.SystemWebsiteUrl; }
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;

namespace CydeNo.Extensions
{
    /// <summary>
    /// The CydeNo.Extensions.ManagedOperatingHours represents a look at the place's operating hours over the course of a week.
    /// </summary>
    public class ManagedOperatingHours
    {
        /// <summary>
        /// The native operating hours object is held for the wrapper's lifetime; every day property
        /// reads it again on each access.
        /// </summary>
        private readonly Nokia.CALTATO.IOperatingHours operatingHours;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="operatingHours">An instance of Nokia.NMAA.IOperatingHours.</param>
        public ManagedOperatingHours(Nokia.CALTATO.IOperatingHours operatingHours)
        {
            this.operatingHours = operatingHours;
        }

        /// <summary>
        /// Gets a list of the opening ranges on Friday.
        /// </summary>
        public IEnumerable<ManagedTimeInterval> Friday
        {
            get { return GetManagedIntervals(operatingHours.Friday); }
        }

        /// <summary>
        /// Gets a list of the opening ranges on holidays.
        /// </summary>
        public IEnumerable<ManagedTimeInterval> Holiday
        {
            get { return GetManagedIntervals(operatingHours.Holiday); }
        }

        /// <summary>
        /// Gets a list of the opening ranges on Monday.
        /// </summary>
        public IEnumerable<ManagedTimeInterval> Monday
        {
            get { return GetManagedIntervals(operatingHours.Monday); }
        }

        /// <summary>
        /// Gets a list of the opening ranges on Saturday.
        /// </summary>
        public IEnumerable<ManagedTimeInterval> Saturday
        {
            get { return GetManagedIntervals(operatingHours.Saturday); }
        }

        /// <summary>
        /// Gets a list of the opening ranges on Sunday.
        /// </summary>
        public IEnumerable<ManagedTimeInterval> Sunday
        {
            get { return GetManagedIntervals(operatingHours.Sunday); }
        }

        /// <summary>
        /// Gets a list of the opening ranges on Thursday.
        /// </summary>
        public IEnumerable<ManagedTimeInterval> Thursday
        {
            get { return GetManagedIntervals(operatingHours.Thursday); }
        }

        /// <summary>
        /// Gets a list of the opening ranges on Tuesday.
        /// </summary>
        public IEnumerable<ManagedTimeInterval> Tuesday
        {
            get { return GetManagedIntervals(operatingHours.Tuesday); }
        }

        /// <summary>
        /// Gets a list of the opening ranges on Wednesday.
        /// </summary>
        public IEnumerable<ManagedTimeInterval> Wednesday
        {
            get { return GetManagedIntervals(operatingHours.Wednesday); }
        }

        /// <summary>
        /// Wraps each native interval lazily. The result is a deferred query, so enumerating it
        /// twice builds new ManagedTimeInterval objects each time and reflects the native list as
        /// it is at enumeration time. A null list throws when this is called.
        /// </summary>
        protected IEnumerable<ManagedTimeInterval> GetManagedIntervals(IList<Nokia.CALTATO.ITimeInterval> timeIntervals)
        {
            // Select is deferred; no wrapper exists until the caller enumerates.
            return timeIntervals.Select(x => new ManagedTimeInterval(x));
        }
    }
}

using System;
using Nokia.CALTATO;

namespace Drive.Common.Utils
{
    /// <summary>
    /// A traffic request sent for a commute, kept until its answer arrives.
    /// </summary>
    public class CommuteTrafficRequestInfo
    {
        public uint CommuteId { get; set; }
        public uint RequestId { get; set; }
        public Action<DateTime> SuccessCallback { get; set; }
        public Action<MyRouteError> ErrorCallback { get; set; }
    }
}

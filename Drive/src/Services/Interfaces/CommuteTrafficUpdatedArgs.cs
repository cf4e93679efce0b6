/*
 * Event arguments carrying two unsigned identifiers and a route error value.
 */
using Nokia.CALTATO;
using System;
namespace Drive.Services.Interfaces
{
    public class CommuteTrafficUpdatedArgs : EventArgs
    {
        public uint CommuteId { get; set; }
        public uint RequestId { get; set; }
        public MyRouteError Error { get; set; }
    }
}

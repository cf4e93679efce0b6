/*
 * Carries a place recommendation's outcome to handlers: the original place id and the operation
 * status, settable only by derived classes.
 */
namespace CydeNo.UIProcess.Events
{
    using System;

    public class PlaceRecommendedEventArgs : EventArgs
    {
        public PlaceRecommendedEventArgs(string originalPlaceId, OperationStatus status)
        {
            this.OriginalPlaceId = originalPlaceId;
            this.Status = status;
        }

        public OperationStatus Status { get; protected set; }

        public string OriginalPlaceId { get; protected set; }
    }
}

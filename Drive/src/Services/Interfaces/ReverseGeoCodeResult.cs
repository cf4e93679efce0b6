using Drive.Entities;
using Drive.Utils;
using Nokia.CALTATO;

namespace Drive.Services.Interfaces
{
    /// <summary>
    /// Takes only the first finder result; Destination stays null on an error or when nothing is
    /// found.
    /// </summary>
    public class ReverseGeoCodeResult
    {
        public ReverseGeoCodeResult(IFinderResultArgs args)
        {
            Error = args.ErrorCode;
            if (Error == FinderError.NoError)
            {
                if (args.Results.Count > 0)
                {
                    Destination = LocationHelper.ConvertToDestination(args.Results[0]);
                }
            }
        }

        public FinderError Error { get; private set; }

        public Destination Destination { get; private set; }

        /// <summary>
        /// Makes the result one that found nothing (the place found lies outside the region asked for).
        /// </summary>
        internal void ClearDestination()
        {
            Destination = null;
        }
    }
}

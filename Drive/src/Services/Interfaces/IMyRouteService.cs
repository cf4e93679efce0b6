/*
 * Runs commute assistance: StartAssistance takes a commute and a track, and events report
 * entering, updates, loss and arrival. Track visibility and preference can be changed while
 * assistance runs. The service also refreshes traffic for commutes, suggests commutes for a
 * position and start time, and receives app activation and deactivation calls.
 */
using Drive.Entities;
using Nokia.CALTATO;
using System;
using System.Collections.Generic;
using System.Device.Location;

namespace Drive.Services.Interfaces
{
    public interface IMyRouteService
    {
        event EventHandler<IAssistanceEnteredArgs> AssistanceEntered;

        event EmptyEventHandler AssistanceLost;

        event EventHandler<IAssistanceUpdatedArgs> AssistanceUpdated;

        event EmptyEventHandler DestinationReached;

        ICommute AssistanceCommute { get; }

        uint AssistanceTrackId { get; set; }

        ICommuteOverview CreateCommuteOverview();

        void ApplicationActivated();
        void ApplicationDeactivated();

        /// <summary>
        /// Calls successCallback with a DateTime on success; errorCallback is optional and
        /// forceUpdate defaults to false.
        /// </summary>
        void UpdateTraffic(
            ICommute commute,
            Action<DateTime> successCallback,
            Action<MyRouteError> errorCallback = null,
            bool forceUpdate = false);

        void CancelTrafficUpdate(ICommute commute);

        void StartAssistance(ICommute commute, ITrack track);

        void StopAssistance();

        bool ShowTrackInAssistance(ITrack track, TrackOrder order);

        bool HideTrackInAssistance(ITrack track);

        void SetUserPreferredTrackInAssistance(ITrack track);

        IList<ICommute> SuggestCommutes(IGeoCoordinates position, long startTime);

        bool HasValidTraffic(ICommute commute);
    }
}

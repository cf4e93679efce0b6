using System;
using System.Collections.Generic;
using System.Device.Location;
using Drive.Entities;
using Drive.FrameworkExtensions;
using Drive.Model.Interfaces;
using Nokia.CALTATO;

namespace Drive.Model
{
    /// <summary>
    /// The app's shared state between pages: the destinations, the chosen one, the route and the
    /// drive mode. One instance; what survives tombstoning goes through SaveStateTo/LoadStateFrom.
    /// </summary>
    public class ApplicationModel : IApplicationModel
    {
        /// <summary>
        /// What the navigation page is doing.
        /// </summary>
        public enum DriveMode
        {
            None,
            Assistance,
            Guidance,
            MyRouteAssistance
        }

        private static readonly ApplicationModel instance = new ApplicationModel();

        public static ApplicationModel Instance
        {
            get { return instance; }
        }

        private ApplicationModel()
        {
            FTUSelectedVoice = -1;
            CommuteEditInfo = new CommuteEditInfo();
        }

        public Destination[] CurrentDestinations { get; set; }
        public GeoCoordinate LastKnownMapCenter { get; set; }

        /// <summary>
        /// The current destination at the selected index (null when there is none); setting one
        /// makes it the only current destination.
        /// </summary>
        public Destination SelectedDestination
        {
            get
            {
                var destinations = CurrentDestinations;
                return destinations != null && SelectedDestinationIndex >= 0 && SelectedDestinationIndex < destinations.Length
                    ? destinations[SelectedDestinationIndex] : null;
            }
            set
            {
                CurrentDestinations = value == null ? null : new[] { value };
                SelectedDestinationIndex = 0;
            }
        }

        public string SearchTerm { get; set; }
        public int SelectedDestinationIndex { get; set; }
        public bool SimulateGuidance { get; set; }
        public Uri CurrentPageUri { get; set; }
        public AppInitializationState AppInitializationState { get; set; }
        public CommuteEditInfo CommuteEditInfo { get; set; }
        public IRoute CurrentRoute { get; set; }

        public DriveMode CurrentDriveMode { get; set; }

        public bool GuidanceMode
        {
            get { return CurrentDriveMode == DriveMode.Guidance; }
        }

        public bool MyRouteAssistanceMode
        {
            get { return CurrentDriveMode == DriveMode.MyRouteAssistance; }
        }

        /// <summary>
        /// Voice chosen during the first-time setup; -1 when none.
        /// </summary>
        public int FTUSelectedVoice { get; set; }

        public uint? CurrentCommuteId { get; set; }
        public uint? CurrentTrackId { get; set; }
        public bool RestartGuidance { get; set; }
        public bool DownloadVoiceDialogShown { get; set; }
        public bool RoamingDialogShown { get; set; }

        /// <summary>
        /// Search request id and rank of the chosen result, for the analytics of the navigation they lead to.
        /// </summary>
        public string CurrentRequestId { get; set; }
        public string CurrentDestinationRank { get; set; }

        public string SelectedProductId { get; set; }
        public string CurrentCountryCode { get; set; }

        public void LoadStateFrom(IDictionary<string, object> state)
        {
            CurrentDestinations = FwUtils.LoadValueFrom<Destination[]>(state, "Model.CurrentDestinations");
            SelectedDestinationIndex = FwUtils.LoadValueFrom<int>(state, "Model.SelectedDestinationIndex");
            LastKnownMapCenter = FwUtils.LoadValueFrom<GeoCoordinate>(state, "Model.LastKnownMapCenter");
            SearchTerm = FwUtils.LoadValueFrom<string>(state, "Model.SearchTerm");
            CommuteEditInfo = FwUtils.LoadValueFrom<CommuteEditInfo>(state, "Model.CommuteEditInfo");
            CurrentDriveMode = FwUtils.LoadValueFrom<DriveMode>(state, "Model.CurrentDriveMode");
            CurrentCommuteId = FwUtils.LoadValueFrom<uint?>(state, "Model.CurrentCommuteId");
            CurrentTrackId = FwUtils.LoadValueFrom<uint?>(state, "Model.CurrentTrackId");
            SimulateGuidance = FwUtils.LoadValueFrom<bool>(state, "Model.SimulateGuidance");
        }

        public void SaveStateTo(IDictionary<string, object> state)
        {
            FwUtils.SaveValueTo(state, "Model.CurrentDestinations", CurrentDestinations);
            FwUtils.SaveValueTo(state, "Model.SelectedDestinationIndex", SelectedDestinationIndex);
            FwUtils.SaveValueTo(state, "Model.LastKnownMapCenter", LastKnownMapCenter);
            FwUtils.SaveValueTo(state, "Model.SearchTerm", SearchTerm);
            FwUtils.SaveValueTo(state, "Model.CommuteEditInfo", CommuteEditInfo);
            FwUtils.SaveValueTo(state, "Model.CurrentDriveMode", CurrentDriveMode);
            FwUtils.SaveValueTo(state, "Model.CurrentCommuteId", CurrentCommuteId);
            FwUtils.SaveValueTo(state, "Model.CurrentTrackId", CurrentTrackId);
            FwUtils.SaveValueTo(state, "Model.SimulateGuidance", SimulateGuidance);
        }
    }
}

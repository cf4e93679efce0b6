namespace Drive.Model.Interfaces
{
    using System;
    using System.Collections.Generic;
    using Drive.Entities;
    using Nokia.CALTATO;
    using Device = System.Device.Location;

    /// <summary>
    /// The interface with common operations and events for the DataModel.
    /// </summary>
    public interface IApplicationModel
    {
        /// <summary>
        /// Gets or sets the calculated routes.
        /// </summary>
        Destination[] CurrentDestinations { get; set; }

        /// <summary>
        /// Gets or sets the last known map center.
        /// </summary>
        Device.GeoCoordinate LastKnownMapCenter { get; set; }

        /// <summary>
        /// Gets or sets the selected destination.
        /// </summary>
        Destination SelectedDestination { get; set; }

        /// <summary>
        /// Gets or sets the search term.
        /// </summary>
        string SearchTerm { get; set; }

        /// <summary>
        /// Gets or sets the selected destination index.
        /// </summary>
        int SelectedDestinationIndex { get; set; }

        /// <summary>
        /// Gets or sets the mode for simulation of guidance.
        /// </summary>
        bool SimulateGuidance { get; set; }
        
        /// <summary>
        /// Gets or sets the current page URI.
        /// </summary>
        Uri CurrentPageUri { get; set; }

        /// <summary>
        /// Gets or sets the app initialization state.
        /// </summary>
        AppInitializationState AppInitializationState { get; set; }

        /// <summary>
        /// Gets or sets the state of the unit that is currently in progress of perfroming an edit operation.
        /// </summary>
        CommuteEditInfo CommuteEditInfo { get; set; }

        /// <summary>
        /// Gets or sets the current route
        /// </summary>
        IRoute CurrentRoute { get; set; }

        /// <summary>
        /// Loads the model state from the provided IDictionary.
        /// </summary>
        /// <param name="state">The state to load.</param>
        void LoadStateFrom(IDictionary<string, object> state);

        /// <summary>
        /// Saves the model state to a provided IDictionary.
        /// </summary>
        /// <param name="state">The state to save.</param>
        void SaveStateTo(IDictionary<string, object> state);
    }
}

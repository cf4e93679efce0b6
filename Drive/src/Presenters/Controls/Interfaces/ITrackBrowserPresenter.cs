/*
 * Track browser contract. Bind and UpdateTracks take a sequence of ITrack, the caller reads the
 * selected track or selects one by uint id, and start and selection events come back.
 */
using System;
using System.Collections.Generic;
using Drive.Resources;
using Microsoft.Phone.Controls;
using Nokia.CALTATO;

namespace Drive.Presenters.Controls.Interfaces
{
    public interface ITrackBrowserPresenter
    {
        event EventHandler<EventArgs> StartButtonClick;
        event EventHandler<EventArgs> SelectionChanged;

        /// <summary>
        /// Write-only; takes the page orientation.
        /// </summary>
        PageOrientation Orientation { set; }

        bool IsEmpty { get; }

        ITrack SelectedTrack { get; }

        /// <summary>
        /// Returns a bool result for the given uint id.
        /// </summary>
        bool SetSelectedTrackById(uint id);

        void Bind(IEnumerable<ITrack> dataSource);

        void UpdateTracks(IEnumerable<ITrack> dataSource);
    }
}

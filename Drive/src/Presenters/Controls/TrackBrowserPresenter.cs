using System;
using System.Collections.Generic;
using System.Linq;
using Drive.Controls;
using Drive.Controls.Interfaces;
using Drive.Entities;
using Drive.Presenters.Controls.Interfaces;
using Drive.Utils;
using Microsoft.Phone.Controls;
using Nokia.CALTATO;

namespace Drive.Presenters.Controls
{
    /// <summary>
    /// Shows a commute's tracks in the track browser, one item per track with the selected one in
    /// view; a horizontal flick selects the next or previous track (wrapping around).
    /// </summary>
    public class TrackBrowserPresenter : ITrackBrowserPresenter
    {
        private readonly TrackBrowser browser;
        private readonly List<ITrackBrowserItem> items = new List<ITrackBrowserItem>();
        private List<ITrack> tracks = new List<ITrack>();
        private int selectedIndex;

        public event EventHandler<EventArgs> StartButtonClick;
        public event EventHandler<EventArgs> SelectionChanged;

        public TrackBrowserPresenter(TrackBrowser browser)
        {
            this.browser = browser;
        }

        public PageOrientation Orientation
        {
            set
            {
                browser.ReorientateItems(value);
                PlaceItems();
            }
        }

        public bool IsEmpty
        {
            get { return tracks.Count == 0; }
        }

        public ITrack SelectedTrack
        {
            get { return IsEmpty ? null : tracks[selectedIndex]; }
        }

        public bool SetSelectedTrackById(uint id)
        {
            int index = tracks.FindIndex(track => track.Id == id);
            if (index < 0)
                return false;
            Select(index);
            return true;
        }

        public void Bind(IEnumerable<ITrack> dataSource)
        {
            browser.Children.Clear();
            items.Clear();
            tracks = dataSource.ToList();
            selectedIndex = 0;
            foreach (var track in tracks)
            {
                var item = new TrackBrowserItem();
                Fill(item, track);
                item.StartButtonClick += (s, e) => { if (StartButtonClick != null) StartButtonClick(this, e); };
                item.Flick += OnFlick;
                items.Add(item);
                browser.AddElement(item, "TrackBrowserItem" + track.Id);
            }
            browser.ResizeItems();
            PlaceItems();
        }

        /// <summary>
        /// Refreshes the items of the tracks given (matched by id).
        /// </summary>
        public void UpdateTracks(IEnumerable<ITrack> dataSource)
        {
            foreach (var track in dataSource)
            {
                int index = tracks.FindIndex(t => t.Id == track.Id);
                if (index < 0)
                    continue;
                tracks[index] = track;
                Fill(items[index], track);
            }
        }

        private static void Fill(ITrackBrowserItem item, ITrack track)
        {
            GenericMeasure time = TimeHelper.GetReadableMeasure(track.EstimatedTime.TotalSeconds, true);
            GenericMeasure distance = DistanceHelper.GetReadableDistanceMeasure(track.Length);
            item.TrackId = track.Id;
            item.TrackName = track.Name;
            item.LastEstimatedTime = track.EstimatedTime;
            item.EstimationValue = time.Value;
            item.EstimationUnit = time.Unit;
            item.DistanceValue = distance.Value;
            item.DistanceUnit = distance.Unit;
            item.SetVisualState(track.IsBlocking ? TrackBrowserItemStates.Blocked : TrackBrowserItemStates.Default);
        }

        private void OnFlick(object sender, FlickGestureEventArgs e)
        {
            if (e.Direction != System.Windows.Controls.Orientation.Horizontal || tracks.Count < 2)
                return;
            int step = e.HorizontalVelocity < 0 ? 1 : -1;
            Select((selectedIndex + step + tracks.Count) % tracks.Count);
        }

        private void Select(int index)
        {
            bool changed = index != selectedIndex;
            selectedIndex = index;
            PlaceItems();
            if (changed && SelectionChanged != null)
                SelectionChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// The selected item is in view, the others one item width per place to its sides.
        /// </summary>
        private void PlaceItems()
        {
            for (int i = 0; i < items.Count; i++)
            {
                items[i].TranslateX((i - selectedIndex) * browser.ActualWidth);
            }
        }
    }
}

/*
 * Event data for a search-result tap: result index and tap kind.
 */
using System;

namespace Drive.Pages.Interfaces
{
    public class SearchResultTapEventArgs : EventArgs
    {
        public int TappedResultIndex { get; set; }

        public PlaceListItemTapType TapType { get; set; }
    }
}

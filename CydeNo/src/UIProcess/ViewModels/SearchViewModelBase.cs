/*
 * Runs place searches for a live-sight view model and keeps the header text and loading caption in
 * step with the search term. SetSearchStarted stores the request's Guid in PlacesRequestHandle. If
 * results are already shown, it first moves them into a "previous" slot that LoadPreviousResults
 * can restore once. BindEvents subscribes to PlaceService, which reports results for several
 * request types. OnPlacesResultReceived passes on only GetSearchPlaces replies, and
 * OnSearchRequestReceived applies a reply only if its ticket matches the pending handle. So
 * SetSearchStarted must record the guid before the reply arrives, or the reply is dropped.
 */
using CydeNo.Framework;
using CydeNo.Services;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents.ExpCompHeaders;
using CydeNo.UIComponents.Helper;
using CydeNo.UIState;
using CydeNo.i18n;
using System;
using System.Globalization;

namespace CydeNo.UIProcess.ViewModels
{
    internal abstract class SearchViewModelBase : LiveSightViewModelBase
    {
        public event EventHandler<CommunicationResultArgs> ResultsReceived;
        private string prefilledString;

        /// <summary>
        /// A search is in progress while a ticket is pending. The handle goes back to Guid.Empty
        /// once the matching reply is handled.
        /// </summary>
        public bool IsSearching { get { return PlacesRequestHandle != Guid.Empty; } }
        public string PrefilledString { get { return prefilledString; } set { prefilledString = value; OnPropertyChanged("PrefilledString"); } }
        public override string LoadingText
        {
            get
            {
                // Outside AR map mode the plain search loading text is used, whatever the current
                // view.
                if (!InArMapMode)
                    return LocalizedResourceStrings.SEARCH_HEADER_LOADING_TEXT;

                string textForHeader;
                switch (CurrentLiveSightView)
                {
                    // During these resume and check views the base class caption is kept instead
                    // of one built from the search term.
                    case ArView.ResumingLiveSightView:
                    case ArView.CompassCalibrationView:
                    case ArView.PositioningCheckView:
                    case ArView.CameraCheckView:
                        textForHeader = base.LoadingText;
                        break;
                    default:
                        textForHeader = CreateLoadingCaptionForHeader();
                        break;
                }
                return textForHeader;
            }
        }
        public string SearchTerm { get; set; }
        internal string PreviousSearchTerm { get; set; }

        public string CreateLoadingCaptionForHeader()
        {
            if (InArMapMode && !string.IsNullOrEmpty(SearchTerm))
                return Services.Helper.Template(LocalizedResourceStrings.LIVESIGHT_SEARCH_HEADER_LOADING_TEXT, SearchTerm);
            else
                return LocalizedResourceStrings.SEARCH_HEADER_LOADING_TEXT;
        }

        /// <summary>
        /// Restores the snapshot taken by SetSearchStarted and then clears it, so it can be
        /// restored only once. Returns true if anything is shown, which includes results that are
        /// still current when there was no snapshot.
        /// </summary>
        public virtual bool LoadPreviousResults()
        {
            bool hasData = HasPreviousResults;
            
            if (hasData)
            {
                PlacesResults = PreviousResults;
                SelectedResultIndex = PreviousSelectedResultIndex;

                SearchTerm = PreviousSearchTerm;
                SetHeaderToSearchTerm();

                PreviousResults = null;
                PreviousSelectedResultIndex = -1;
                PreviousSearchTerm = null;
            }

            return hasData || HasPlacesResults;
        }

        public virtual void ClearAllResults()
        {
            PreviousResults = null;
            PreviousSelectedResultIndex = -1;
            PreviousSearchTerm = null;
            PlacesResults = null;
            SelectedResultIndex = -1;
            SearchTerm = null;
        }

        public virtual void SetSearchStarted(string term, bool useQuotes, Guid guid)
        {
            PlacesRequestHandle = guid;

            // A snapshot is taken only when results are shown, so a search started from an empty
            // list keeps the earlier snapshot.
            if (PlacesResults != null)
            {
                PreviousResults = BaseResults;
                PreviousSelectedResultIndex = SelectedResultIndex;
                PreviousSearchTerm = SearchTerm;
            }

            PlacesResults = null;
            SelectedResultIndex = -1;

            HeaderState = ExpCompHeaderControl.HeaderState.Loading;
            SearchTerm = term;
            HeaderText = FormatSearchTerm(term, useQuotes);
            HeaderSubText = null;

            // LoadingText is computed from SearchTerm and the header state, so bindings must be
            // told to read it again.
            OnPropertyChanged("LoadingText");
        }

        public void SetHeaderToSearchTerm()
        {
            HeaderState = ExpCompHeaderControl.HeaderState.Ready;
            if (!string.IsNullOrEmpty(SearchTerm))
                HeaderText = FormatSearchTerm(SearchTerm, true);
        }

        /// <summary>
        /// With quotes, "cafe" becomes "CAFE" wrapped in double quotes. Without quotes, any quote
        /// marks are removed and the term is still upper-cased. Null or empty input is returned
        /// unchanged.
        /// </summary>
        public string FormatSearchTerm(string term, bool useQuotes)
        {
            if (!string.IsNullOrEmpty(term))
            {
                term = term.ToUpper();
                if (useQuotes)
                    term = string.Format(CultureInfo.InvariantCulture, "\"{0}\"", term);
                else if (term.IndexOf("\"", StringComparison.InvariantCulture) > -1)
                    term = term.Replace("\"", string.Empty);
            }
            return term;
        }

        protected override void BindEvents()
        {
            base.BindEvents();
            PlaceService.Current.ResultReceived += OnPlacesResultReceived;
        }

        protected override void UnbindEvents()
        {
            base.UnbindEvents();
            PlaceService.Current.ResultReceived -= OnPlacesResultReceived;
        }

        protected virtual void OnSearchRequestReceived(object sender, CommunicationResultArgs e)
        {
            // Replies with no arguments, or with the ticket of an older or unrelated request, are
            // ignored, so only the latest search updates the view.
            if (e == null || PlacesRequestHandle != e.RequestTicket)
                return;

            CommunicationFailure = e.Failed ? new CommunicationFailure(e.FailReason, false) : null;
            PlacesRequestHandle = Guid.Empty;

            // A failed or empty reply leaves the previous PlacesResults as they are, because
            // SetSearchStarted has already set them to null.
            SearchResult[] places = e.Result as SearchResult[];
            if (places != null && places.Length > 0)
            {
                PlacesResults = places;
            }
            else
            {
                // When there are no results, the query is kept in PrefilledString.
                PrefilledString = e.Query;
            }

            HeaderState = ExpCompHeaderControl.HeaderState.Ready;

            // Raised last, so handlers see the results, failure and header state already updated.
            if (ResultsReceived != null)
                ResultsReceived(this, e);
        }

        private void OnPlacesResultReceived(object sender, CommunicationResultArgs e)
        {
            // Results of other request types come through the same PlaceService event and are
            // skipped here.
            if(e.RequestType == CommunicationRequestType.GetSearchPlaces)
                OnSearchRequestReceived(sender, e);
        }
    }
}

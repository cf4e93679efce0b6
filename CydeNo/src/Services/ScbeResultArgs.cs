namespace CydeNo.Services
{
    /// <summary>
    /// Outcome of a native search request. Data is untyped, and its shape depends on RequestType.
    /// </summary>
    public class ScbeResultArgs : System.EventArgs
    {
        private bool failed;
        private readonly object data;
        private readonly CommunicationRequestType requestType;
        private ScbeError error;

        /// <summary>
        /// The defaults describe a success with no data. The error defaults to UnknownError even
        /// then, so read ScbeError only when Failed is true.
        /// </summary>
        public ScbeResultArgs(
            CommunicationRequestType requestType,
            bool failed = false,
            object data = null,
            ScbeError error = ScbeError.UnknownError)
        {
            this.failed = failed;
            this.data = data;
            this.error = error;
            this.requestType = requestType;
        }

        public CommunicationRequestType RequestType
        {
            get { return requestType; }
        }

        public bool Failed
        {
            get { return failed; }
        }

        public object Data
        {
            get { return data; }
        }

        public ScbeError ScbeError
        {
            get { return error; }
        }
    
        /// <summary>
        /// The flag as passed to the constructor, under the name the generated piece of the
        /// favourites service reads it (that piece passes true on success).
        /// </summary>
        public bool Status
        {
            get { return failed; }
        }

        /// <summary>
        /// The data, under the name the generated piece of the favourites service reads it.
        /// </summary>
        public object ReturnValue
        {
            get { return data; }
        }

        public bool IsError
        {
            get { return failed; }
            set { failed = value; }
        }

        public ScbeError Error
        {
            get { return error; }
            set { error = value; }
        }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// The favourites the result carries; empty when it carries none.
        /// </summary>
        public System.Collections.Generic.IList<Entities.Place.SearchResult> FavoritesList
        {
            get { return data as System.Collections.Generic.IList<Entities.Place.SearchResult> ?? new System.Collections.Generic.List<Entities.Place.SearchResult>(); }
        }

        /// <summary>
        /// Set when the local store is found inconsistent, so the caller may build it anew.
        /// </summary>
        public bool TryRecreateDatabase { get; set; }
}
}

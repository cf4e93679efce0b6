namespace CydeNo.Services
{
    /// <summary>
    /// Outcome of a native search request. Data is untyped, and its shape depends on RequestType.
    /// </summary>
    public class ScbeResultArgs : System.EventArgs
    {
        private readonly bool failed;
        private readonly object data;
        private readonly CommunicationRequestType requestType;
        private readonly ScbeError error;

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
    }
}

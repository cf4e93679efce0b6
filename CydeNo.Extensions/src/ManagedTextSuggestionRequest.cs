using Nokia.CALTATO;
using CydeNo;

namespace CydeNo.Extensions
{
    /// <summary>
    /// The same native request is given to the base class and kept here, so both act on one object.
    /// </summary>
    public class ManagedTextSuggestionRequest : ManagedPlacesRequest
    {
        private readonly TextSuggestionRequest request;

        /// <summary>
        /// Create a text-suggestion object.
        ///
        /// CydeNo for .NET applications typically use a <see cref="ManagedTextSuggestionRequest"/> as follows:
        /// <para>1. Create a <see cref="ManagedTextSuggestionRequest">ManagedTextSuggestionRequest</see> object.</para>
        /// <para>2. Add a handler for the <see cref="ResultReady"/> event.</para>
        /// <para>3. Configure the <see cref="ManagedSearchRequest"/> object for the desired search, for example by setting latitude, longitude and radius.</para>
        /// <para>4. Call the GetResults method to initiate search.</para>
        /// <para>5. Wait for <see cref="ManagedTextSuggestionEventArgs"/> to find out when search result is arrived.</para>
        /// <para>6. Use <see cref="ManagedLocation"/> to access the parsed result.</para>
        /// </summary>
        public ManagedTextSuggestionRequest() : this(new TextSuggestionRequest())
        {
        }
        
        internal ManagedTextSuggestionRequest(TextSuggestionRequest request) : base(request)
        {
            this.request = request;
            // The handler is attached once, when the object is constructed, and never detached, so
            // results are forwarded for the request's whole lifetime.
            this.request.ResultReady += OnResultReady;
        }

        /// <summary>
        /// Raised when the result of the object being processed.
        /// </summary>
        public event System.EventHandler<ManagedTextSuggestionEventArgs> ResultReady = delegate { };

        /// <summary>
        /// Gets or sets the search expression to be resolved.
        /// </summary>
        public string QueryString
        {
            get { return request.QueryString; }
            set { request.put_QueryString(value); }
        }

        protected void OnResultReady(TextSuggestionRequest sender, TextSuggestionEventArgs args)
        {
            // The native args are wrapped so subscribers see this wrapper as the sender.
            ResultReady(this, new ManagedTextSuggestionEventArgs(args));
        }
    }
}

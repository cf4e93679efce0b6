using System.Net;
using CydeNo.Services;

namespace CydeNo.UIComponents.Helper
{
	/// <summary>
	/// Holds the communication failure reason along with the http status code if such status code exists
	/// </summary>
    public class CommunicationFailure
    {
        /// <summary>
        /// All fields are readonly and set only in the constructor, so an instance does not change
        /// after it is created.
        /// </summary>
        private readonly CommunicationFailReason reason;
        private readonly HttpStatusCode statusCode = HttpStatusCode.Unused; //default for when no HTTP failure reason
        private readonly bool suppressMessage;
        
        /// <summary>
        /// Initial constructor.
        /// To be called when there is no http status code.
        /// </summary>
        /// <param name="reason">Communication fail reason</param>
        /// <param name="suppressMessage">Suppress failure message on toast ui</param>
        public CommunicationFailure(CommunicationFailReason reason, bool suppressMessage = false)
            : this(reason, HttpStatusCode.Unused, suppressMessage) 
        {
            //an http status code of Unused represents that no HTTP failure reason exists
        }

        /// <summary>
        /// Secondary constructor. To be called with an http status code.
        /// </summary>
        /// <param name="reason">Communication fail reason</param>
        /// <param name="statusCode">Http status code</param>
        /// <param name="suppressMessage">Suppress failure message on toast ui</param>
        public CommunicationFailure(CommunicationFailReason reason, HttpStatusCode statusCode, bool suppressMessage = false) 
        {
            this.reason = reason;
            // The first constructor passes Unused, so StatusCode cannot tell "no HTTP code" apart
            // from a caller who passed Unused explicitly.
            this.statusCode = statusCode;
            // Read by consumers to decide whether the failure is shown as a toast; the failure is
            // still reported either way.
            this.suppressMessage = suppressMessage;
        }

        /// <summary>
        /// Gets communication fail reason
        /// </summary>
        public CommunicationFailReason Reason
        {
            get
            {
                return this.reason;
            }
        }

        /// <summary>
        /// Gets an Http status code. 
        /// If this property has the value Unused (306) no HTTP failure is occurring (is default value).
        /// </summary>
        public HttpStatusCode StatusCode 
        {
            get
            {
                return this.statusCode;
            }
        }

        /// <summary>
        /// Gets a flag set when failure message should not be printed on toast UI
        /// </summary>
        public bool SuppressMessage
        {
            get
            {
                return this.suppressMessage;
            }
        }
    }
}

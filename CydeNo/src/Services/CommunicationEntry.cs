/*
 * Pairs a communication request with its request type. BaseService keeps these by handle, so that
 * when a request fails the type can be reported together with the query and failure reason.
 */
using CydeNo.Services.Requests;

namespace CydeNo.Services
{
    public class CommunicationEntry
    {
        private readonly ICommunicationRequest request;
        private readonly CommunicationRequestType requestType;

        public CommunicationEntry(ICommunicationRequest request, CommunicationRequestType requestType)
        {
            this.request = request;
            this.requestType = requestType;
        }

        public CommunicationRequestType RequestType
        {
            get { return requestType; }
        }

        public ICommunicationRequest Request
        {
            get { return request; }
        }
    }
}

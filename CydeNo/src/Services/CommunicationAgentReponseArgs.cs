/*
 * Immutable event arguments for a communication result: the query, ticket, request type and result
 * object are set once by the constructor and exposed read-only. Result is typed as object, so a
 * consumer must cast it according to RequestType.
 */
#region using directives

using System;

#endregion

namespace CydeNo.Services
{
    internal class CommunicationAgentReponseArgs : EventArgs
    {
        private readonly string query;
        private readonly Guid ticket;
        private readonly CommunicationRequestType requestType;
        private readonly object result;

        public CommunicationAgentReponseArgs(string query, Guid ticket, CommunicationRequestType requestType, object result)
        {
            this.query = query;
            this.ticket = ticket;
            this.requestType = requestType;
            this.result = result;
        }

        public string Query
        {
            get { return query; }
        }

        public Guid Ticket
        {
            get { return ticket; }
        }

        public CommunicationRequestType RequestType
        {
            get { return requestType; }
        }

        public object Result
        {
            get { return result; }
        }
    }
}

/*
 * Request plumbing for account calls: the endpoint URI, filling common fields on base and
 * sign-in-or-register requests, and handling request errors and expired sign-ins with a
 * cancellation token.
 */
using System.Threading;
using HERE.Account.Model;
using HERE.Account.Network;

namespace HERE.Account.Implementation
{
    interface IAccountRequestService
    {
        string EndpointUri { get; }

        void SetBaseRequestFields(BaseRequest request);
        void SetBaseSignInOrRegisterRequestFields(BaseSignInOrRegisterRequest request);
        void HandleRequestErrorAsync(RequestException<RequestErrorResponse> exception, CancellationToken cancellationToken);
        void HandleSignInExpiredAsync(CancellationToken cancellationToken);
    }
}

/*
 * Sends JSON requests of three kinds and returns typed results.
 */
using System.Threading;
using System.Threading.Tasks;

namespace HERE.Account.Network
{
    public interface IJsonRequestHandler
    {
        /// <summary>
        /// Only the URL and request kind are required; body and auth info default to null, status
        /// to Successful, and cancellation to none.
        /// </summary>
        Task<TReturnType> RequestAsync<TReturnType, TRequestErrorType>(string url, JsonRequestType type,
            object requestData = null, string authInfoScheme = null, string authInfoToken = null, RequestStatus requestStatus = RequestStatus.Successful,
            CancellationToken cancellationToken = default(CancellationToken));
    }

    public enum JsonRequestType
    {
        SendAndRetrieve,
        Retrieve,
        Update
    }
}

using System.Threading;
using System.Threading.Tasks;

namespace HERE.Account.Network
{
    public interface IJsonRequestHandler
    {
        /// <summary>
        /// Sends a JSON request and returns the response. The error body is read as
        /// TRequestErrorType. successStatus is the status counted as success.
        /// </summary>
        Task<TReturnType> RequestAsync<TReturnType, TRequestErrorType>(string url, JsonRequestType type,
            object requestData, string authorizationScheme, string autorizationToken, RequestStatus successStatus,
            CancellationToken cancellationToken);
    }

    public enum JsonRequestType
    {
        SendAndRetrieve,
        Retrieve,
        Update
    }
}

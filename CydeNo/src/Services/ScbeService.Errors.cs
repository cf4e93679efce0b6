namespace CydeNo.Services
{
    using System;
    using EvvoLor;

    public partial class ScbeService
    {
        /// <summary>
        /// Throws a ScbeResultException carrying the matching error unless the response completed.
        /// A 401 server reply is an authentication challenge.
        /// </summary>
        private void ValidateResponse(ScbeResponseBase response)
        {
            ScbeResponseStatus status = response.Status;
            if (status == ScbeResponseStatus.Completed)
            {
                return;
            }

            throw new ScbeResultException(
                status == ScbeResponseStatus.Unauthorized ? ScbeError.Unauthorized
                : status == ScbeResponseStatus.AccountUnavailable ? ScbeError.AccountUnavailable
                : status == ScbeResponseStatus.InvalidOperation ? ScbeError.InvalidOperation
                : status == ScbeResponseStatus.TimedOut ? ScbeError.SyncTimeout
                : status == ScbeResponseStatus.Aborted ? ScbeError.SyncAborted
                : response.HttpStatusCode == 401 ? ScbeError.AuthenticationChallenge
                : ScbeError.InternalError);
        }

        /// <summary>
        /// The error reported for an exception other than a ScbeResultException.
        /// </summary>
        private ScbeError TranslateException(Exception e)
        {
            if (e is TimeoutException)
            {
                return ScbeError.SyncTimeout;
            }

            return e is OperationCanceledException ? ScbeError.SyncAborted : ScbeError.InternalError;
        }
    }
}

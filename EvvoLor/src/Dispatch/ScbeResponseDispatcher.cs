using System;

namespace EvvoLor.Dispatch
{
    /// <summary>
    /// Hands responses to the caller's callback, at once and on the calling thread, so a caller can
    /// read a local result right after the call. A null callback drops the response.
    /// </summary>
    public class ScbeResponseDispatcher
    {
        /// <summary>
        /// An error message given here replaces the response's own.
        /// </summary>
        internal static void DispatchResponse<R>(R response, Action<R> callback, string errorMessage = null) where R : ScbeResponse
        {
            if (errorMessage != null)
            {
                response.ErrorMessage = errorMessage;
            }
            if (callback != null)
            {
                callback(response);
            }
        }

        internal static void DispatchResponse<T>(ScbeResponse<T> response, Action<ScbeResponse<T>> callback, string errorMessage = null)
        {
            DispatchResponse<ScbeResponse<T>>(response, callback, errorMessage);
        }

        internal static void DispatchResponse<T>(ScbeListResponse<T> response, Action<ScbeListResponse<T>> callback, string errorMessage = null)
        {
            DispatchResponse<ScbeListResponse<T>>(response, callback, errorMessage);
        }

        internal static void DispatchResponse<T>(ScbeMultiCreateResponse<T> response, Action<ScbeMultiCreateResponse<T>> callback, string errorMessage = null)
        {
            DispatchResponse<ScbeMultiCreateResponse<T>>(response, callback, errorMessage);
        }

        internal static void DispatchResponse<T>(ScbeSynchronizeResponse<T> response, Action<ScbeSynchronizeResponse<T>> callback, string errorMessage = null)
        {
            DispatchResponse<ScbeSynchronizeResponse<T>>(response, callback, errorMessage);
        }

    }
}

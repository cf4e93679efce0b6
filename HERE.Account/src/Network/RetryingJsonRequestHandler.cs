/*
 * Wraps another IJsonRequestHandler and repeats a call when it throws NetworkException, up to
 * retryCount extra attempts. Between attempts it waits, and the wait is multiplied by the gradual
 * multiplier after each pause. Other exceptions, including RequestException, pass straight through
 * on the first failure.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using HERE.Account.Exceptions;
using HERE.Common;


namespace HERE.Account.Network
{
    internal class RetryingJsonRequestHandler : IJsonRequestHandler
    {
        private readonly IJsonRequestHandler _handler;
        private readonly int _retryCount;
        private readonly TimeSpan _retryDelay;
        private readonly double _retryDelayGradualMultiplier;

        public RetryingJsonRequestHandler(IJsonRequestHandler handler, int retryCount, TimeSpan retryDelay, double retryDelayGradualMultiplier)
        {
            // A retryCount of 0 means a single attempt with no retry.
            if (retryCount < 0)
            {
                throw new ArgumentOutOfRangeException("retryCount", "must be 0 or higher");
            }

            // A multiplier below 1 shrinks successive delays and one above 1 grows them; zero or
            // negative would give a non-positive delay.
            if (retryDelayGradualMultiplier <= 0)
            {
                throw new ArgumentOutOfRangeException("retryDelayGradualMultiplier", "must be positive");
            }

            _handler = handler;
            _retryCount = retryCount;
            _retryDelay = retryDelay;
            _retryDelayGradualMultiplier = retryDelayGradualMultiplier;
        }

        public async Task<TReturnType> RequestAsync<TReturnType, TRequestErrorType>(string url, JsonRequestType type, object requestData, string authorizationScheme, string autorizationToken, RequestStatus successStatus, CancellationToken token)
        {
            var delay = _retryDelay;

            // Attempt i is rethrown once i reaches retryCount, giving at most retryCount + 1
            // calls. For example, retryCount 2, delay 1s and multiplier 2 give a call, a 1s wait,
            // a call, a 2s wait and a final call whose failure is rethrown.
            for (var i = 0; ; i++)
            {
                try
                {
                    return await _handler.RequestAsync<TReturnType, TRequestErrorType>(url, type, requestData, authorizationScheme, autorizationToken, successStatus, token);
                }
                catch (NetworkException)
                {
                    if (i >= _retryCount)
                    {
                        throw;
                    }
                }

                await TaskHelper.Delay(delay, token);
                // Scales the delay in ticks, truncated; for example, 500 ms with multiplier 1.5
                // becomes 750 ms.
                delay = TimeSpan.FromTicks((Int64)(_retryDelayGradualMultiplier * delay.Ticks));
            }
        }
    }
}

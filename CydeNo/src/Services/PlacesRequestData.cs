/*
 * Tracks one ManagedPlacesRequest with its per-request extras and a two-second retry timer, and
 * reports each lifecycle step through an optional callback given at construction. The constructor
 * reports Initialize and then stamps StartTime. Retry arms the timer, and its first tick closes
 * the timer and reports Retry. Cleanup closes the timer and reports Cleanup, and CancelAndCleanup
 * does that before cancelling the request. The timer reference is guarded by timerSync because
 * ticks arrive on a thread-pool thread while Retry, Cleanup and Dispose may run on other threads.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Threading;
using CydeNo.Extensions;

namespace CydeNo.Services
{
    /// <summary>
    /// Class instance hold all the data specific for a 
    /// item registered for particular request
    /// </summary>
    internal class PlacesRequestData : IEquatable<PlacesRequestData>, IDisposable
    {
        /// <summary>
        /// Receives the tracked request and the step; it runs on whichever thread caused the step,
        /// which is the timer thread for Retry.
        /// </summary>
        public delegate void StateManagementDelegate(ManagedPlacesRequest req, State state);

        public enum State
        {
            Initialize,
            Retry,
            Cleanup,
            /// <summary>
            /// Alias of Initialize: both have the value 0, so a callback cannot tell them apart.
            /// </summary>
            Created = Initialize
        }

        #region private members

        /// <summary>
        /// Used as both due time and period, but the tick handler closes the timer, so it fires
        /// about two seconds after Retry.
        /// </summary>
        private const int RetryTimerInterval = 2000; // in msec
        private readonly StateManagementDelegate stateManagementDelegate;
        private Timer retryTimer;
        private readonly object timerSync = new object();
        #endregion

        #region Constructors

        public PlacesRequestData(ManagedPlacesRequest request, StateManagementDelegate stateMethod)
        {
            AssociatedFields = new Dictionary<string, string>();
            Request = request;
            stateManagementDelegate = stateMethod;
            if (stateManagementDelegate != null)
            {
                // The callback runs before StartTime is set, so at that point StartTime still
                // holds default(DateTime).
                stateManagementDelegate(Request, State.Initialize);
            }
            StartTime = DateTime.Now;
        }
        #endregion Constructors

        #region Public Properties
        public ManagedPlacesRequest Request { get; private set; }

        public Dictionary<String, String> AssociatedFields { get; private set; }

        public CommunicationRequestType Type { get; set; }

        public string QueryString { get; set; }

        public DateTime StartTime { get; private set; }
        #endregion

        #region Utility Methods

        public bool Equals(PlacesRequestData other)
        {
            // Identity rests only on the wrapped request; type, query string and associated fields
            // are ignored.
            return Request == other.Request;
        }

        /// <summary>
        /// Stop the retry timer and clear the places request ref
        /// </summary>
        public void Cleanup()
        {
            CloseRetryTimer();
            if (stateManagementDelegate != null)
            {
                stateManagementDelegate(Request, State.Cleanup);
            }
        }

        /// <summary>
        /// cancel the places request and cleanup
        /// </summary>
        public void CancelAndCleanup()
        {
            // With no request, Cleanup is skipped as well, so no Cleanup notification is sent.
            if (null == Request)
            {
                return;
            }
            Cleanup();
            Request.Cancel();
        }
        
        /// <summary>
        /// try again with latest data 
        /// </summary>
        public void Retry()
        {
            StartRetryTimer();
        }

        public void Dispose()
        {
            CloseRetryTimer();
        }
        #endregion Utility Methods


        #region Event Handlers
        private void OnRetryTimerTick()
        {
            CloseRetryTimer();
            if (stateManagementDelegate != null)
            {
                stateManagementDelegate(Request, State.Retry);
            }
        }


        #endregion Event Handlers

        #region Timer Handling
        private void CloseRetryTimer()
        {
            lock (timerSync)
            {
                if (null != retryTimer)
                {
                    // Stops further callbacks; the reference is then dropped without calling
                    // Dispose.
                    retryTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    retryTimer = null;
                }
            }
        }

        private void StartRetryTimer()
        {
            lock (timerSync)
            {
                if (retryTimer != null)
                {
                    // Monitor locks are re-entrant, so calling CloseRetryTimer while holding
                    // timerSync does not deadlock; a pending retry is replaced and the two-second
                    // wait starts over.
                    CloseRetryTimer();
                }
                retryTimer = new Timer(callback => OnRetryTimerTick());
                retryTimer.Change(RetryTimerInterval, RetryTimerInterval);
            }
        }
        #endregion Timer Handling
    }
}

/*
 * Batches queued analytics events and sends them in the background, one batch per loop pass.
 * Process adds events to a BlockingQueue backed by a persistent cache, and setting Running to true
 * starts RunLoop on a background executor. Each RunLoop pass loads the cache once, takes up to
 * _sendQueueSize events, sends them as one package, puts failed batches back at the front, then
 * schedules the next pass. FlushAsync cuts the batch wait short and waits on _noSendingOngoing,
 * which the loop sets once the queue is empty or sending has stopped. A separate timed loop
 * rewrites the persistent copy whenever the queue has changed.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using HERE.Analytics.Cache;
using HERE.Analytics.Model;
using HERE.Analytics.Request;
using HERE.Analytics.Util;
using HERE.Common;

#endregion

namespace HERE.Analytics.Flush
{
    internal class BatchedFlushHandler : IDisposable
    {
        #region Fields

        /// <summary>
        /// Set while nothing is waiting to be sent, so FlushAsync callers pass straight through; it
        /// is reset whenever items are queued during running, and set again by RunLoop once the
        /// queue drains or sending stops.
        /// </summary>
        private readonly AsyncManualResetEvent _noSendingOngoing = new AsyncManualResetEvent(false);

        private readonly int _sendQueueSize;
        private readonly TimeSpan _maxQueueTime;
        private readonly int _maxQueueSize;
        private readonly TimeSpan? _refreshPersistentSendQueueInterval;
        private readonly int _autoRetryCount;
        private readonly bool _clearSendQueueOnStartup;
        private readonly PackageService _packageService;
        private readonly BlockingQueue<BaseAnalyticsEvent> _queue;
        private readonly IRequestHandler _requestHandler;
        private readonly LatestWinsTaskExecutor _backgroundExecutor = new LatestWinsTaskExecutor();

        private readonly LatestWinsTaskExecutor _timedPersistentRefreshExecutor = new LatestWinsTaskExecutor();
        private readonly object _processLock = new object();

        private bool _continue;

        /// <summary>
        /// Number of FlushAsync calls in progress; the shared stop-wait source is only replaced
        /// once this drops back to zero.
        /// </summary>
        private int _flushesRequested;

        /// <summary>
        /// Cancelled by FlushAsync so a pending Dequeue stops waiting for a full batch or the
        /// time-out and returns what it has.
        /// </summary>
        private CancellationTokenSource _stopDequeueWaitTcs = new CancellationTokenSource();
        /// <summary>
        /// Cancelled when Running goes false, which aborts the current Dequeue; replaced with a
        /// fresh source each time sending resumes.
        /// </summary>
        private CancellationTokenSource _cancelDequeueTcs = new CancellationTokenSource();
        /// <summary>
        /// Cancelled on Dispose to abort a request that is in flight.
        /// </summary>
        private CancellationTokenSource _disposedTcs = new CancellationTokenSource();

        private volatile bool _isInit;
        /// <summary>
        /// Counts down on each non-WebException send failure and is reset to _autoRetryCount after
        /// a successful send.
        /// </summary>
        private int _autoRetriesLeft;

        /// <summary>
        /// Completed at the end of BackgroundInitialize; WaitInitialization hands out its task.
        /// </summary>
        private TaskCompletionSource<object> _initTcs;

        private volatile bool _disposed = false;

        #endregion

        #region Constructor

        internal BatchedFlushHandler(PackageService packageService, IRequestHandler requestHandler,
            int sendQueueSize, TimeSpan maxQueueTime, int maxQueueSize,
            bool clearSendQueueOnStartup, TimeSpan? refreshPersistentSendQueueInterval, int autoRetryCount,
            PersistentCache<BaseAnalyticsEvent> cache)
        {
            _packageService = packageService;
            _requestHandler = requestHandler;

            _sendQueueSize = sendQueueSize;
            _maxQueueTime = maxQueueTime;
            _maxQueueSize = maxQueueSize;
            _refreshPersistentSendQueueInterval = refreshPersistentSendQueueInterval;
            _clearSendQueueOnStartup = clearSendQueueOnStartup;
            _autoRetriesLeft = _autoRetryCount = autoRetryCount;
            _queue = new BlockingQueue<BaseAnalyticsEvent>(cache);
            // Starts in the "nothing pending" state so FlushAsync does not block before anything
            // is queued.
            _noSendingOngoing.Set();

            _initTcs = new TaskCompletionSource<object>();
        }

        #endregion

        #region Dispose

        public void Dispose()
        {
            // Stopping first disables dequeue and cancels the current dequeue, so the loop does
            // not schedule another pass.
            Running = false;

            //aborting the ongoing dequeue
            _queue.Dispose();

            // Aborts any MakeRequestAsync still in progress.
            _disposedTcs.Cancel();
            _disposedTcs.Dispose();

            //kill background flushes
            _backgroundExecutor.CancelOwnedTask();

            //kill background persistent send queue refresher
            _timedPersistentRefreshExecutor.CancelOwnedTask();

            // Checked by the persistent refresh loop and by RunLoop before sending, so neither
            // starts new work after disposal.
            _disposed = true;

            Logger.Debug("Sender disposed");
        }

        #endregion

        #region IFlushHandler

        #region Public

        public void Process(BaseAnalyticsEvent analyticsEvent)
        {
            // The count is read before taking the lock; the limit check compares against this
            // snapshot.
            int queueSize = _queue.Count;

            lock (_processLock)
            {
                // Example: with _maxQueueSize 1000 and 1000 queued, the event is logged and
                // dropped instead of enqueued.
                if (queueSize >= _maxQueueSize)
                {
                    string warnMessage = "Dropped message because queue is too full.";
                    var customDimensions = new SerializeableDictionary();

                    customDimensions.Add("message id", analyticsEvent.MessageId);
                    customDimensions.Add("queue size", _queue.Count);
                    customDimensions.Add("max queue size", _maxQueueSize);

                    Logger.Warn(warnMessage, customDimensions);
                    return;
                }

                _queue.Enqueue(analyticsEvent);

                // Only while running; when stopped the event stays queued but flush callers are
                // not made to wait for it.
                if (_continue)
                {
                    _noSendingOngoing.Reset();
                }

                string message = "Added an analyticsEvent to the queue.";
                var dimensions = new SerializeableDictionary();

                dimensions.Add("type", analyticsEvent.Type);
                dimensions.Add("queue size", _queue.Count);

                Logger.Debug(message, dimensions);
            }
        }

        public Task WaitInitialization()
        {
            // When stopped the loop never runs BackgroundInitialize, so waiting on _initTcs could
            // block forever.
            if (!Running)
            {
                return TaskHelper.EmptyTask;
            }

            return _initTcs.Task;
        }

        public async Task FlushAsync()
        {
            Logger.Debug("Blocking flush waiting until the queue is fully empty...");

            lock (_processLock)
            {
                // Makes a Dequeue that is waiting for more events return early with the current
                // batch.
                _stopDequeueWaitTcs.Cancel();

                ++_flushesRequested;
            }

            Logger.Debug("Blocking flush waiting for sending to be finished..");
            // If sending was stopped no pass will set the event, so the wait is skipped.
            if (!_cancelDequeueTcs.IsCancellationRequested)
            {
                await _noSendingOngoing.WaitAsync();
            }

            lock (_processLock)
            {
                _flushesRequested--;

                // Only the last finishing flush replaces the cancelled source; with two
                // overlapping flushes the first to finish leaves it cancelled, so batches keep
                // going out without waiting until the other flush is done as well.
                if (_flushesRequested == 0)
                {
                    _stopDequeueWaitTcs.Cancel();
                    _stopDequeueWaitTcs.Dispose();
                    _stopDequeueWaitTcs = new CancellationTokenSource();
                }
            }
            Logger.Debug("Blocking flush completed.");
        }

        public Task RefreshPersistentSendQueueAsync()
        {
            // Does nothing until BackgroundInitialize has loaded the queue from the cache.
            if (!_isInit)
            {
                return TaskHelper.EmptyTask;
            }

            string message = "Refreshing persistent send queue.";
            var dimensions = new SerializeableDictionary();

            dimensions.Add("queue size", _queue.Count);

            Logger.Debug(message, dimensions);

            return _queue.RefreshPersistentCopyAsync();
        }
        #endregion

        public bool Running
        {
            get
            {
                lock (_processLock)
                {
                    return _continue;
                }
            }
            set
            {
                lock (_processLock)
                {
                    if (_continue == value)
                        return;

                    _continue = value;

                    // Starting: block flushes if there is queued data, or if initialization has
                    // not run yet, since it may find leftover items from an earlier run.
                    if (_continue)
                    {
                        if (_queue.Count > 0 || !_isInit)
                        {
                            _noSendingOngoing.Reset();
                        }

                        // The previous source may already be cancelled by an earlier stop, so a
                        // fresh one is needed for the new dequeues.
                        _cancelDequeueTcs?.Dispose();
                        _cancelDequeueTcs = new CancellationTokenSource();

                        _queue.ContinueDequeue();

                        Start();

                        Logger.Debug("Sending continued");
                    }
                    else
                    {
                        // Stopping: prevents further dequeues and aborts a dequeue that is
                        // currently waiting.
                        _queue.DisableDequeue();

                        _cancelDequeueTcs.Cancel();

                        Logger.Debug("Sending stopped");
                    }
                }
            }
        }

        #endregion

        public void ClearQueue()
        {
            _queue.Clear();
        }

        private void Start()
        {
            Logger.Debug("Starting async flush threading ..");

            EnqueueLoop();
        }

        private void EnqueueLoop()
        {
            // Each call queues one RunLoop pass; RunLoop calls this again at its end to form the
            // loop.
            Task.Run(() => _backgroundExecutor.ExecuteAsync(RunLoop));
        }

        private async Task BackgroundInitialize()
        {
            // Loads the persisted queue, optionally clearing it first, before any new events are
            // sent.
            await _queue.InitAsync(_clearSendQueueOnStartup);

            //if there is something in the queue, that means we have not sent at all, or only partially.
            //we can set all to not waiting for sending, so that flush can return
            if (_queue.Count == 0)
            {
                _noSendingOngoing.Set();
                Logger.Debug("No items were remaining in the queue from the last run.");
            }
            else if (Running)
            {
                //if the system is disabled during this step, we must not block that which should not be blocked
                _noSendingOngoing.Reset();
                string message = "Items were remaining in the queue from the last run.";
                var dimensions = new SerializeableDictionary();

                dimensions.Add("queue size", _queue.Count);

                Logger.Debug(message, dimensions);
            }

            // Refresh timing starts only after the cache is loaded, so it never writes over data
            // that has not yet been read.
            StartBackgroundRefresh();

            // Set before completing the task so a caller resuming from WaitInitialization sees
            // _isInit as true.
            _isInit = true;
            _initTcs.SetResult(null);
        }

        private void StartBackgroundRefresh()
        {
            if (!_refreshPersistentSendQueueInterval.HasValue)
            {
                return;
            }

            // The action is assigned after declaration so the lambda can call itself to schedule
            // the next round.
            Action startBackgroundPersistentCacheRefresh = null;
            startBackgroundPersistentCacheRefresh = () =>
            {
                Func<CancellationToken, Task> persistentRefreshFunc = async cancellationToken =>
                {
                    try
                    {
                        if (_disposed)
                        {
                            return;
                        }

                        //delay is cancellable by
                        // - the background task is stopped (via dispose)
                        // - the cancellation token CancellationToken
                        await Task.Delay(_refreshPersistentSendQueueInterval.Value, cancellationToken);

                        if (_disposed || cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }

                        // Skips the write when nothing changed since the last check.
                        if (_queue.IsQueueChangedSinceLastCheck())
                        {
                            await RefreshPersistentSendQueueAsync();
                        }

                        // Schedules the next round only after a complete pass; any exception,
                        // including cancellation of the delay, ends the chain silently.
                        startBackgroundPersistentCacheRefresh();
                    }
                    catch (Exception)
                    {
                    }
                };

                Task.Run(() => _timedPersistentRefreshExecutor.ExecuteAsync(persistentRefreshFunc));
            };

            startBackgroundPersistentCacheRefresh();
        }

        private async Task RunLoop(CancellationToken loopCancel)
        {
            // Only the first pass initializes; later passes skip straight to dequeueing.
            if (!_isInit)
            {
                //make sure we first load the cache before sending new events
                await BackgroundInitialize();
            }

            var sendCount = 0;
            var flushQueueTimedOut = false;
            var continuedRunning = false;

            try
            {
                // The span works out as about _maxQueueTime; a zero or negative value skips
                // dequeueing and leaves messages null.
                var maxQueueUntil = DateTime.Now + _maxQueueTime;
                var maxQueueTimeSpan = maxQueueUntil - DateTime.Now;
                List<BaseAnalyticsEvent> messages = null;
                if (Running && maxQueueTimeSpan.TotalMilliseconds > 0)
                {
                    CancellationToken stopWaitCancel;
                    CancellationToken stopDequeueTask;

                    // Token sources are replaced under this lock by FlushAsync and Running, so
                    // both tokens are read together under it.
                    lock (_processLock)
                    {
                        stopWaitCancel = _stopDequeueWaitTcs.Token;
                        stopDequeueTask = _cancelDequeueTcs.Token;
                    }

                    //dequeue will block the current thread until either an time-out or the max message count is reached.
                    //this is no busy waiting, only a thread-suspension
                    CancellationTokenSource dequeueTokenSource =
                        CancellationTokenSource.CreateLinkedTokenSource(stopDequeueTask, loopCancel);

                    // Returns when _sendQueueSize events are taken, the time-out passes, or
                    // stopWaitCancel fires; cancellation through the linked token surfaces as an
                    // exception caught below.
                    messages =
                            await _queue.Dequeue(_sendQueueSize, maxQueueTimeSpan, stopWaitCancel, dequeueTokenSource.Token);
                }

                if (messages == null)
                {
                    Logger.Debug("Dequeue was cancelled");
                }
                else
                {
                    string dequeueMessage = "Dequeued analyticsEvent in async loop.";
                    var queueDimensions = new SerializeableDictionary();

                    queueDimensions.Add("number of messages", messages.Count);
                    queueDimensions.Add("queue size", _queue.Count);

                    Logger.Debug(dequeueMessage, queueDimensions);
                }

                // A batch dequeued while sending was being stopped is not sent here.
                if (messages != null && messages.Count > 0 && Running)
                {
                    var package = _packageService.Create(messages);

                    var actionMessage = "Created flush Action.";
                    var actionDimensions = new SerializeableDictionary();

                    actionDimensions.Add("Action size", messages.Count);

                    Logger.Debug(actionMessage, actionDimensions);

                    Exception exception = null;

                    try
                    {
                        if (!_disposed)
                        {
                            //dispose will actually stop all sending operations
                            await _requestHandler.MakeRequestAsync(package, _disposedTcs.Token);

                            sendCount++;
                        }
                    }
                    catch (TaskCanceledException)
                    {
                        // A cancelled request is rethrown to the outer empty handler, so this
                        // batch is neither put back in the queue nor refreshed into the persistent
                        // copy.
                        throw;
                    }
                    catch (Exception e)
                    {
                        Logger.Error("Exception occurred when sending request",
                            new SerializeableDictionary().Add("exception", e.Message).Add("stackTrace",
                                e.StackTrace));
                        exception = e;
                    }

                    if (exception != null)
                    {
                        // When stopped, no later pass will run, so flush waiters are released now.
                        if (!Running)
                        {
                            _noSendingOngoing.Set();
                        }

                        // WebExceptions always requeue the batch without using a retry. Other
                        // errors use retries: with _autoRetryCount 2, two failures requeue and the
                        // third is rethrown, which clears the queue below.
                        if (!(exception is WebException))
                        {
                            if (_autoRetriesLeft > 0)
                            {
                                --_autoRetriesLeft;
                            }
                            else
                            {
                                throw exception;
                            }
                        }

                        // Puts the batch back at the front so it keeps its order on the next
                        // attempt.
                        _queue.EnqueueAllInBeginning(package.AnalyticsEvents);
                    }
                    else
                    {
                        // A success restores the full retry budget.
                        _autoRetriesLeft = _autoRetryCount;
                    }
                }

                await Task.Yield();
            }
            catch (TaskCanceledException)
            {
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                Logger.Error("Exception occurred in flush handler",
                    new SerializeableDictionary().Add("exception", e.Message).Add("stackTrace",
                        e.StackTrace));

                // Marks the queue to be cleared because it is unknown whether the failed batch
                // reached the server.
                flushQueueTimedOut = true;
            }

            // Assigned before the try so the reschedule check below still has a value if the
            // cleanup throws.
            continuedRunning = Running;
            try
            {
                if (flushQueueTimedOut)
                {
                    //queue content is corrupted because it is unknown if the data was uploaded
                    _queue.Clear();
                }
                else if (sendCount > 0)
                {
                    //only update the queue if we really removed something from the cache
                    await RefreshPersistentSendQueueAsync();
                }

                //check if we are running and if so, add another analyticsEvent safety
                continuedRunning = Running;
                // Flushes are released when the queue is empty or sending has stopped; otherwise
                // they stay blocked until a later pass empties it.
                if (_queue.Count == 0 || !continuedRunning)
                {
                    //If there was nothing remaining or if we are not to send anymore, unblock the clients waiting for that.
                    //the main reason we do not block infinitely here is that we can shut down the service while being
                    //blocked in a flush __without__ having to wait until everything was finished.
                    _noSendingOngoing.Set();

                    string message = "Finished queue.";
                    var dimensions = new SerializeableDictionary();

                    dimensions.Add("flushes requested", _flushesRequested);

                    Logger.Debug(message, dimensions);
                }
                else
                {
                    string message = "Did not finish the whole queue yet.";
                    var dimensions = new SerializeableDictionary();

                    dimensions.Add("flushes requested", _flushesRequested);
                    dimensions.Add("queue size", _queue.Count);

                    Logger.Debug(message, dimensions);
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                Logger.Error("Exception occurred in flush handler",
                    new SerializeableDictionary().Add("exception", e.Message).Add("stackTrace",
                        e.StackTrace));
            }

            // Schedules the next pass; stopping or cancelling the loop token ends the cycle until
            // Running is set true again.
            if (continuedRunning && !loopCancel.IsCancellationRequested)
            {
                EnqueueLoop();
            }

        }
    }
}

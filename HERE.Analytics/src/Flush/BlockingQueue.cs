/*
 * An in-memory FIFO of items that consumers take in batches asynchronously, mirrored to a
 * persistent cache on request. Enqueue and EnqueueAllInBeginning add items and release a semaphore
 * once per item. Dequeue loops under the list lock, taking the requested count when enough items
 * exist, otherwise awaiting the semaphore until a linked token fires, after which it takes
 * whatever is there. InitAsync loads cached items to the front unless Clear ran first, and
 * RefreshPersistentCopyAsync writes a snapshot back. The list lock guards the items and the change
 * flag; a separate async lock serializes cache access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using HERE.Analytics.Cache;
using System.Threading.Tasks;
using HERE.Analytics.Model;
using HERE.Common;

namespace HERE.Analytics.Flush
{
    internal class BlockingQueue<T> : IBlockingQueue<T> where T : class, IBinarySerializable
    {
        private readonly PersistentCache<T> _cache;
        /// <summary>
        /// Set by every mutation; IsQueueChangedSinceLastCheck reads and resets it, telling a
        /// caller whether the queue moved since that caller's last check.
        /// </summary>
        private bool _queueChangedSinceLastCheck;

        /// <summary>
        /// Serializes the cache read in InitAsync against the cache write in
        /// RefreshPersistentCopyAsync.
        /// </summary>
        private readonly AsyncLock _cacheWait = new AsyncLock();
        private readonly CancellationTokenSource _discontinueToken = new CancellationTokenSource();
        private readonly List<T> _queue = new List<T>();
        private volatile bool _continue = true;
        /// <summary>
        /// Starts at zero. Each release signals one added item, and Dequeue awaits it instead of
        /// polling.
        /// </summary>
        private readonly SemaphoreSlim _addedToQueueEvent = new SemaphoreSlim(0);
        /// <summary>
        /// Set by Clear; once true, InitAsync returns without loading, so items cleared before
        /// initialization are not restored from the cache.
        /// </summary>
        private volatile bool _clearedCacheBeforeInit;
        private volatile bool _disableDequeue;

        public BlockingQueue(PersistentCache<T> cache)
        {
            _cache = cache;
        }

        public int Count
        {
            get
            {
                lock (_queue)
                {
                    return _queue.Count;
                }
            }
        }

        public void Dispose()
        {
            // After this, adds are dropped and Dequeue returns null. The single Release wakes a
            // waiting Dequeue so it sees the cancelled token.
            _continue = false;
            _discontinueToken.Cancel();
            _addedToQueueEvent.Release();
        }

        public async Task InitAsync(bool clearCache)
        {
            if (_clearedCacheBeforeInit)
            {
                return;
            }

            List<T> items = null;

            using (await _cacheWait.LockAsync())
            {
                // With clearCache true nothing is loaded. A failed load is logged and leaves the
                // queue unchanged.
                if (!clearCache)
                {
                    try
                    {
                        items = await _cache.GetAsync();
                    }
                    catch (Exception e)
                    {
                        string message = "Could not load the contents of the cache.";
                        var args = new SerializeableDictionary();
                        args.Add("message", e.Message);
                        args.Add("stack trace", e.StackTrace);
                        Logger.Error(message, args);
                    }
                }
            }

            if (items != null)
            {
                // Cached items go in front of anything enqueued since construction, so they are
                // dequeued first.
                EnqueueAllInBeginning(items);
            }
        }

        public void Enqueue(T data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data", "No queue nulls allowed.");
            }

            // After Dispose, adds are ignored silently rather than rejected.
            if (!_continue)
            {
                return;
            }

            lock (_queue)
            {
                _queue.Add(data);
                _queueChangedSinceLastCheck = true;
            }

            _addedToQueueEvent.Release();
        }

        public async Task RefreshPersistentCopyAsync()
        {
            List<T> queueCopy;

            lock (_queue)
            {
                // The copy is taken under the lock so the slower cache write runs without blocking
                // producers or Dequeue.
                queueCopy = new List<T>(_queue);
            }

            using (await _cacheWait.LockAsync())
            {
                await _cache.SetAsync(queueCopy);
            }
        }

        public void EnqueueAllInBeginning(List<T> list)
        {
            if (!_continue || list.Count == 0)
            {
                return;
            }

            lock (_queue)
            {
                _queue.InsertRange(0, list);
                _queueChangedSinceLastCheck = true;
            }

            // One release per inserted item, e.g. 3 items raise the semaphore count by 3.
            _addedToQueueEvent.Release(list.Count);
        }

        public async Task<List<T>> Dequeue(int numItems, TimeSpan? maxWait, CancellationToken stopWaitingToken, CancellationToken cancelDequeueToken)
        {
            // Fires when the caller stops waiting, the caller cancels, Dispose runs, or maxWait
            // elapses.
            var fallbackToken = CancellationTokenSource.CreateLinkedTokenSource(stopWaitingToken, cancelDequeueToken, _discontinueToken.Token);
            if (maxWait != null)
            {
                fallbackToken.CancelAfter((TimeSpan)maxWait);
            }

            // Returns null, not an empty list, when disposed or disabled.
            if (!_continue || _disableDequeue)
            {
                fallbackToken.Dispose();
                return null;
            }
            CancellationToken effectiveToken = fallbackToken.Token;

            List<T> result = null;

            while (true)
            {
                lock (_queue)
                {
                    // Hard cancellation ends the loop with no result, and any items stay queued.
                    if (cancelDequeueToken.IsCancellationRequested || _discontinueToken.IsCancellationRequested)
                    {
                        break;
                    }

                    // Once the wait is stopped or times out, the batch shrinks to what exists:
                    // asking for 10 with 4 queued returns 4, and with none queued returns an empty
                    // list.
                    if (effectiveToken.IsCancellationRequested && numItems > _queue.Count)
                    {
                        numItems = _queue.Count;
                    }

                    if (_queue.Count >= numItems)
                    {
                        result = _queue.Take(numItems).ToList();
                        _queue.RemoveRange(0, Math.Min(numItems, _queue.Count));
                        break;
                    }
                }

                try
                {
                    // Wakes on an add or on cancellation. After cancellation the next pass always
                    // breaks through the shrink branch above.
                    await _addedToQueueEvent.WaitAsync(effectiveToken);
                }
                catch (TaskCanceledException)
                {
                    //no need to handle cancellation exception
                }
                catch (OperationCanceledException)
                {
                    //no need to handle cancellation exception on linked token
                }
                catch (Exception) { /* no exception please */ }
            }

            fallbackToken.Dispose();

            // Null signals hard cancellation, as distinct from an empty batch.
            if (cancelDequeueToken.IsCancellationRequested || _discontinueToken.IsCancellationRequested || result == null)
            {
                return null;
            }

            _queueChangedSinceLastCheck |= result.Count > 0;
            return result;
        }

        public void Clear()
        {
            // Only the in-memory list is emptied; the persistent copy changes only on the next
            // refresh.
            _clearedCacheBeforeInit = true;
            lock (_queue)
            {
                _queue.Clear();
                _queueChangedSinceLastCheck = true;
            }
        }

        public void DisableDequeue()
        {
            // Checked only when Dequeue starts, so a call that is already waiting is unaffected.
            _disableDequeue = true;
        }
        public void ContinueDequeue()
        {
            _disableDequeue = false;
        }
        public bool IsQueueChangedSinceLastCheck()
        {
            // Reading and resetting under one lock means a single change is reported as true to
            // only one caller.
            lock (_queue)
            {
                var result = _queueChangedSinceLastCheck;
                _queueChangedSinceLastCheck = false;
                return result;
            }
        }
    }
}

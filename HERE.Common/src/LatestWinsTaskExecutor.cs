using System;
using System.Threading;
using System.Threading.Tasks;

namespace HERE.Common
{
    /// <summary>
    /// Ensures that at most one task executes at a time, with priority for the most recent task.
    /// Attempts to cancel any pending tasks.
    /// </summary>
    public class LatestWinsTaskExecutor
    {
        /// <summary>
        /// Returns true if this task owns a cancellation token.
        /// </summary>
        public bool OwnsInternalTask
        {
            // True while a call made through this executor's own overloads is queued or running
            // and has not been superseded or cancelled.
            get { return _tokenSource != null; }
        }

        /// <summary>
        /// Asynchronously executes a task with higher priority than any tasks started by this continuation.
        /// Attempts to cancel any pending unstarted tasks.
        /// </summary>
        /// <param name="taskWithToken">A task to execute using an internal cancellation token.</param>
        /// <param name="continuationAction">An optional continuation action.</param>
        /// <returns>A task that executes a previously issued asynchronous task if it has not been canceled.</returns>
        public async Task ExecuteAsync(
            Func<CancellationToken, Task> taskWithToken,
            Action continuationAction = null)
        {
            // Passing this as the owner makes CancelOwnedTask's lock(this) guard the same field
            // that these calls cancel and replace.
            await ExecuteAsync(
                    taskWithToken,
                    this,
                    AccessTokenSource,
                    AssignTokenSource,
                    continuationAction)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// The task is wrapped to return 0 so the generic path does the work; the 0 is discarded.
        /// </summary>
        public async Task ExecuteAsync(
            Func<CancellationToken, Task> taskWithToken,
            object tokenSourceOwner,
            Func<CancellationTokenSource> accessTokenSource,
            Action<CancellationTokenSource> assignTokenSource,
            Action continuationAction = null)
        {
            await ExecuteAsync<int>(
                    async token => { await taskWithToken(token); return 0; },
                    tokenSourceOwner,
                    accessTokenSource,
                    assignTokenSource,
                    continuationAction)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Asynchronously executes a task with higher priority than any tasks started by this continuation.
        /// Attempts to cancel any pending unstarted tasks.
        /// </summary>
        /// <typeparam name="TResult">Result type for await'ed tasks.</typeparam>
        /// <param name="taskWithToken">A task to execute using an internal cancellation token.</param>
        /// <param name="continuationAction">An optional continuation action.</param>
        /// <returns>A task that executes a previously issued asynchronous task if it has not been canceled.</returns>
        public async Task<TResult> ExecuteAsync<TResult>(
            Func<CancellationToken, Task<TResult>> taskWithToken,
            Action continuationAction = null)
        {
            return await ExecuteAsync(
                    taskWithToken,
                    this,
                    AccessTokenSource<TResult>,
                    AssignTokenSource<TResult>,
                    continuationAction)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Asynchronously executes a task with higher priority than any tasks started by this continuation.
        /// Attempts to cancel any pending unstarted tasks.
        /// </summary>
        /// <typeparam name="TResult">Result type for await'ed tasks.</typeparam>
        /// <param name="taskWithToken">A task to execute using an internal cancellation token.</param>
        /// <param name="tokenSourceOwner">Owns a cancellation token source field, to be accessed with lock.</param>
        /// <param name="accessTokenSource">Accesses the cancellation token source with lock.</param>
        /// <param name="assignTokenSource">Assigns new cancellation token source with lock.</param>
        /// <param name="continuationAction">An optional continuation action.</param>
        /// <returns>A task that executes a previously issued asynchronous task if it has not been canceled.</returns>
        public async Task<TResult> ExecuteAsync<TResult>(
            Func<CancellationToken, Task<TResult>> taskWithToken,
            object tokenSourceOwner,
            Func<CancellationTokenSource> accessTokenSource,
            Action<CancellationTokenSource> assignTokenSource,
            Action continuationAction = null)
        {
            // Stays default when this call is superseded or cancelled, so the caller gets
            // default(TResult) rather than an exception.
            TResult value = default(TResult);

            // Monitor.Enter instead of lock because the monitor must be released before the first
            // await, and on several separate paths; each path exits exactly once.
            Monitor.Enter(tokenSourceOwner);

            var tokenSource = accessTokenSource();
            if (tokenSource != null)
            {
                try
                {
                    // Cancelling the previous source makes its pending WaitAsync throw, or makes
                    // its post-task check drop its result, so the newest call wins.
                    tokenSource.Cancel();
                }
                catch (ObjectDisposedException)
                {
                    // The previous call's using block has already disposed it; clear the field and
                    // continue with the monitor still held.
                    assignTokenSource(null);
                }
                catch
                {
                    // The try below is not yet entered, so the monitor is released here before
                    // rethrowing.
                    Monitor.Exit(tokenSourceOwner);
                    throw;
                }
            }

            // Any OperationCanceledException from this block, including one thrown by
            // taskWithToken, ends in the empty catch and returns default.
            try
            {
                // Disposed when this call finishes, so a later call may find it disposed in the
                // field, hence the ObjectDisposedException catch above.
                using (var newTokenSource = new CancellationTokenSource())
                {
                    assignTokenSource(newTokenSource);
                    // Released before awaiting because a monitor cannot be held across an await:
                    // the continuation may resume on another thread.
                    Monitor.Exit(tokenSourceOwner);

                    // If a newer call cancels this token while waiting, WaitAsync throws and the
                    // semaphore was never acquired, so nothing is released.
                    await _executionSemaphore.WaitAsync(newTokenSource.Token)
                        .ConfigureAwait(continueOnCapturedContext: false);

                    TResult result = value;

                    try
                    {
                        // Cancelled after acquiring the semaphore but before starting: the task is
                        // skipped and the semaphore is still released below.
                        if (!newTokenSource.IsCancellationRequested)
                        {
                            result = await taskWithToken(newTokenSource.Token)
                                .ConfigureAwait(continueOnCapturedContext: false);
                        }
                    }
                    catch (Exception)
                    {
                        // Released before rethrowing so later callers are not blocked forever.
                        _executionSemaphore.Release();

                        lock (tokenSourceOwner)
                        {
                            // Only clear the field if it still holds this call's source; a newer
                            // call may already have replaced it.
                            if (newTokenSource == accessTokenSource())
                            {
                                assignTokenSource(null);
                            }
                        }

                        throw;
                    }

                    _executionSemaphore.Release();

                    // Re-taken so the cancellation check and the field comparison cannot
                    // interleave with a newer call cancelling this source.
                    Monitor.Enter(tokenSourceOwner);

                    // A result produced by a run that was cancelled meanwhile is discarded, even
                    // though the task completed.
                    if (!newTokenSource.IsCancellationRequested)
                    {
                        value = result;

                        if (newTokenSource == accessTokenSource())
                        {
                            assignTokenSource(null);
                        }

                        // Released before the continuation so external code runs outside the lock
                        // and any exception it throws leaves the monitor free.
                        Monitor.Exit(tokenSourceOwner);

                        // NOTE: This line initiates external code that could throw exceptions.
                        if (continuationAction != null) continuationAction();
                    }
                    else
                    {
                        if (newTokenSource == accessTokenSource())
                        {
                            assignTokenSource(null);
                        }

                        Monitor.Exit(tokenSourceOwner);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }

            return value;
        }

        /// <summary>
        /// Cancels the latest internal task being executed if any.
        /// </summary>
        public void CancelOwnedTask()
        {
            // Locks on this, matching the owner used by the overloads without an explicit owner.
            lock (this)
            {
                if (_tokenSource != null)
                {
                    _tokenSource.Cancel();
                    // The running call later sees a different field value and leaves the field
                    // alone.
                    _tokenSource = null;
                }
            }
        }

        private Task _registeredTask;
        private Task<bool> _executionTask = Task.FromResult(false);

        /// <summary>
        /// The run started by the latest <see cref="RequestExecution"/>: true once the registered
        /// task has run, false while none has run or when a newer request superseded it.
        /// </summary>
        public Task<bool> ExecutionTask
        {
            get { return _executionTask; }
        }

        /// <summary>
        /// Sets the unstarted task that the next <see cref="RequestExecution"/> runs.
        /// </summary>
        public void RegisterTask(Task task)
        {
            _registeredTask = task;
        }

        /// <summary>
        /// Starts the registered task through this executor, cancelling an earlier request that has
        /// not started yet.
        /// </summary>
        public void RequestExecution()
        {
            var task = _registeredTask;
            _executionTask = ExecuteAsync(async token =>
            {
                task.Start();
                await task;
                return true;
            });
        }

        /// <summary>
        /// Count 1: only one taskWithToken runs at a time per executor, across every overload and
        /// owner.
        /// </summary>
        private readonly SemaphoreSlim _executionSemaphore = new SemaphoreSlim(1);

        private CancellationTokenSource _tokenSource = null;

        private CancellationTokenSource AccessTokenSource()
        {
            return _tokenSource;
        }

        private void AssignTokenSource(CancellationTokenSource source)
        {
            _tokenSource = source;
        }

        /// <summary>
        /// Same field as the non-generic accessor, so generic and non-generic calls cancel each
        /// other.
        /// </summary>
        private CancellationTokenSource AccessTokenSource<TResult>()
        {
            return _tokenSource;
        }

        private void AssignTokenSource<TResult>(CancellationTokenSource source)
        {
            _tokenSource = source;
        }
    }
}

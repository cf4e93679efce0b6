using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System;

using HERE.Analytics.Model;

namespace HERE.Analytics.Flush
{
	/// <summary>
	/// Interface for blocking queue.
	/// </summary>
	internal interface IBlockingQueue<T> : IDisposable
	{
		/// <summary>
		/// Gets the queue size in memory.
		/// </summary>
		/// <value>The count.</value>
		int Count { get; }

		/// <summary>
		/// Initialize queue state asynchronously, this method must be called after queue instance is constructed and before any other methods.
		/// </summary>
		/// <returns>The async.</returns>
		/// <param name="clearCache">indicate wheter clear memory and storage.</param>
		Task InitAsync(bool clearCache);

		/// <summary>
		/// Enqueue the specified data.
		/// </summary>
		/// <param name="data">Data to enqueue.</param>
		void Enqueue(T data);

		/// <summary>
		/// It will insert events at the beginning of the queue.
		/// This method is useful for cases where we are out of sync for short periods (like request failed), it inserts events back to the queue without recreating events...
		/// </summary>
		/// <param name="list">List items.</param>
		void EnqueueAllInBeginning(List<T> list);

		/// <summary>
		/// As long as down stream needs to reload persistent copy, use this method.
		/// </summary>
		Task RefreshPersistentCopyAsync();

		/// <summary>
		/// When successfully get certain amount element, return Task
		/// If there is no enough elements queued before timeout, return Task with empty input List
		/// </summary>
		/// <param name="numItems">Number of items to wait for before returning.</param>
		/// <param name="maxWait">Maximum amount of time to wait for data. If null wait forever.</param>
		/// <param name="stopWaitingToken">Cancellation token used to indicate stop waiting, and return immediatly.</param>
		/// <param name="cancelDequeueToken">Indicates whether or not all dequeue operations on this instance should be canceled.</param>
		Task<List<T>> Dequeue(int numItems, TimeSpan? maxWait, CancellationToken stopWaitingToken, CancellationToken cancelDequeueToken);

		/// <summary>
		/// Clear the current elements in the queue.
		/// </summary>
		void Clear();

		/// <summary>
		/// Disable dequeue, which means current consumers will wait.
		/// </summary>
		void DisableDequeue();

		/// <summary>
		/// Resume dequeue, after calling disable dequeue...
		/// </summary>
		void ContinueDequeue();

		/// <summary>
		/// Determines whether is queue changed since last check or not.
		/// </summary>
		/// <returns><c>true</c> if is queue changed since last check; otherwise, <c>false</c>.</returns>
		bool IsQueueChangedSinceLastCheck();
	}
}

/*
 * Wraps Task.Delay, Task.WhenAny and TaskCompletionSource in static async helpers for delayed
 * results, timeouts, delayed actions and waiting for events. The timeout helpers race the caller's
 * task against a delay task and look only at which finishes first, so the losing task keeps
 * running. The event waiters subscribe a self-removing handler, complete a TaskCompletionSource
 * from it, and tie cancellation to a token registration. The Delay overloads and EmptyTask let
 * waits be skipped when AppEnvironment.IsTesting is set.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace HERE.Common
{
	public static class TaskHelper
	{
		public static async Task<TResult> DelayWithResult<TResult> ( TResult result, int millisecondsDelay )
		{
			await Task.Delay ( millisecondsDelay);
			return result;
		}

		/// <summary>
		/// Wraps the value in a lambda so the Func overload below does the work.
		/// </summary>
		public static Task<TResult> DelayWithResult<TResult>(TResult result, int millisecondsDelay, CancellationToken token)
		{
			return DelayWithResult ( () => result, millisecondsDelay, token );
		}

		public static async Task<TResult> DelayWithResult<TResult> ( Func<TResult> result, int millisecondsDelay, CancellationToken token )
		{
			await Task.Delay ( millisecondsDelay, token );
			return result();
		}

		public static async Task<bool> ExecuteWithTimeout ( Task task, int millisecondsDelay )
		{
			var first = await Task.WhenAny (task, Task.Delay (millisecondsDelay));

			// A cancelled task also wins here and yields true, because only IsFaulted is checked.
			if (first == task) {
				if (task.IsFaulted) {
					// GetResult rethrows the task's own exception rather than an
					// AggregateException.
					task.GetAwaiter().GetResult();
				}
				return true;
			} 

			return false;
		}

		public static async Task<TResult> ExecuteWithTimeout<TResult> ( Task<TResult> task, int millisecondsDelay )
		{
			// The default(TResult) result is never read; the delay only marks the deadline.
			var first = await Task.WhenAny ( task, DelayWithResult (default(TResult), millisecondsDelay ));
			if (first != task) {
				throw new TimeoutException();
			}
			return task.GetAwaiter ().GetResult();
		}

		public static async Task<TResult> ExecuteWithTimeout<TResult>(Task<TResult> task, int millisecondsDelay, CancellationToken token)
		{
			var first = await Task.WhenAny(task, DelayWithResult(default(TResult), millisecondsDelay, token));
			if (first != task)
			{
				// A cancelled token makes the delay task finish first, so the caller gets
				// OperationCanceledException instead of TimeoutException.
				token.ThrowIfCancellationRequested ();
				throw new TimeoutException();
			}
			token.ThrowIfCancellationRequested ();
			return task.GetAwaiter().GetResult();
		}

		public static async Task<TResult> TryExecuteWithTimeout<TResult> ( Task<TResult> task, int millisecondsDelay, TResult defaultResult )
		{
			// Whichever task finishes first supplies the result; for example, a 500 ms task with a
			// 100 ms limit yields defaultResult.
			var first = await Task.WhenAny ( task, DelayWithResult ( defaultResult, millisecondsDelay ) );
			return first.GetAwaiter ().GetResult ();
		}

		/// <summary>
		/// Being async void, it returns nothing to await, so the caller cannot observe when the
		/// action runs or whether it throws.
		/// </summary>
		public static async void RunDelayed ( Action action, int millisecondsDelay )
		{
			await Task.Delay ( millisecondsDelay );
			action ();
		}


		public static async Task RunDelayedAsync ( Action action, int millisecondsDelay, CancellationToken token )
		{
			await Task.Delay ( millisecondsDelay, token );
			// Catches a cancellation that arrives just as the delay finishes, so the action is not
			// run.
			token.ThrowIfCancellationRequested ();
			action ();
		}

		public static async Task RunDelayedAsync ( Func<Task> task, int millisecondsDelay, CancellationToken token )
		{
			await Task.Delay ( millisecondsDelay, token );
			token.ThrowIfCancellationRequested ();
			await task();
		}

		public static Task WaitAsync ( System.Threading.WaitHandle handle )
		{
			// A zero timeout only tests the handle, so an already signalled handle costs no
			// thread-pool thread.
			bool isSet = handle.WaitOne ( 0 );
			if (!isSet) {
				return System.Threading.Tasks.Task.Run (() => handle.WaitOne ());
			}
			return EmptyTask;
		}

		public static Task Delay(int delay)
		{
			// Under test the wait is skipped and a completed task is returned.
			return AppEnvironment.IsTesting ? EmptyTask : Task.Delay(delay);
		}

		public static Task Delay(TimeSpan delay)
		{
			return AppEnvironment.IsTesting ? EmptyTask : Task.Delay(delay);
		}

		public static Task Delay(int delay, CancellationToken cancellationToken)
		{
			return AppEnvironment.IsTesting ? EmptyTask : Task.Delay(delay, cancellationToken);
		}

		public static Task Delay(TimeSpan delay, CancellationToken cancellationToken)
		{
			return AppEnvironment.IsTesting ? EmptyTask : Task.Delay(delay, cancellationToken);
		}

		public static async Task<T> UntilWithEventAsync<T>(Func<T, bool> condition, Action<EventHandler<T>> subscribe, Action<EventHandler<T>> unsubscribe, CancellationToken token = default(CancellationToken), T initial = default(T), int timeout = 0)
		{
			// If initial already satisfies the condition, nothing is subscribed.
			if (condition(initial))
			{
				return initial;
			}
			var tcs = new TaskCompletionSource<T>();
			var registration = default(CancellationTokenRegistration);
			EventHandler<T> handler = null;
			handler = (s, e) =>
			{
				// TrySetResult lets only the first matching event finish the task; later or
				// concurrent events do nothing.
				if (condition(e) && tcs.TrySetResult(e))
				{
					registration.Dispose();
					unsubscribe(handler);
				}
			};

			Action onCancelled = () =>
			{
				unsubscribe(handler);
				tcs.SetCanceled();
			};

			// registration is assigned before subscribing, and the handler reads the captured
			// variable, so it disposes this registration rather than the default one.
			registration = token.Register(onCancelled);
			subscribe(handler);
			if (timeout > 0)
			{
				try
				{
					return await ExecuteWithTimeout(tcs.Task, timeout, token);
				}
				catch (TimeoutException)
				{
					// On timeout the handler must be removed galnolia, since neither the event nor
					// the token path will run to do it.
					unsubscribe(handler);
					throw;
				}
			}
			return await tcs.Task;
		}

		public static async Task<EventArgs> WaitForEventAsync(Action<EventHandler> subscribe, Action<EventHandler> unsubscribe, CancellationToken token)
		{
			var tcs = new TaskCompletionSource<EventArgs>();
			var registration = default(CancellationTokenRegistration);
			EventHandler handler = null;
			// Unlike UntilWithEventAsync, any event completes the wait, with no condition.
			handler = (s, e) =>
			{
				registration.Dispose();

				if (unsubscribe != null)
				{
					unsubscribe(handler);
				}

				tcs.TrySetResult(e);
			};

			Action onCancelled = () =>
			{
				if (unsubscribe != null)
				{
					unsubscribe(handler);
				}
				tcs.SetCanceled();
			};

			registration = token.Register(onCancelled);

			subscribe(handler);
			return await tcs.Task;
		}

		/// <summary>
		/// When unsubscribe is null the handler stays attached after the first event.
		/// </summary>
		public static async Task<T> WaitForEventAsync<T>(Action<EventHandler<T>> subscribe, Action<EventHandler<T>> unsubscribe = null, CancellationToken token = default(CancellationToken))
		{
			var tcs = new TaskCompletionSource<T>();
			var registration = default(CancellationTokenRegistration);
			EventHandler<T> handler = null;
			handler = (s, e) =>
			{
				registration.Dispose();

				if (unsubscribe != null)
				{
					unsubscribe(handler);
				}

				tcs.TrySetResult(e);
			};

			Action onCancelled = () =>
			{
				if (unsubscribe != null)
				{
					unsubscribe(handler);
				}
				tcs.SetCanceled();
			};

			registration = token.Register(onCancelled);

			subscribe(handler);
			return await tcs.Task;
		}

		/// <summary>
		/// Setting the caller's reference to null makes a second call do nothing.
		/// </summary>
		public static void Cancel ( ref System.Threading.CancellationTokenSource tokenSource )
		{
			if (tokenSource != null)
			{
				tokenSource.Cancel ();
				tokenSource = null;
			}
		}

		public static Task EmptyTask
		{
			get
			{
				// Each read creates a new completed task.
				return Task.FromResult<object>(null);
			}
		}
	}
}

using System.Threading.Tasks;

namespace HERE.Analytics.Util
{
    /// <summary>
    /// Task util.
    /// </summary>
    internal static class TaskUtil
    {
        /// <summary>
        /// Creates a completed task.
        /// </summary>
        /// <returns>The completed task.</returns>
        public static Task CreateCompletedTask()
        {
            // Task<object> is a Task, so the non-generic overload reuses the generic one with a
            // null result.
            return CreateCompletedTask<object>(null);
        }

        /// <summary>
        /// Creates a completed task.
        /// </summary>
        /// <returns>The completed task.</returns>
        /// <param name="result">Result of that task.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public static Task<T> CreateCompletedTask<T>(T result)
        {
            // The task is already finished, so awaiting it continues at once without scheduling
            // work.
            return Task.FromResult(result);
        }
    }
}

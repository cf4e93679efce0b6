using System;
using System.Threading.Tasks;

using HERE.Analytics.Flush;
using HERE.Analytics.Model;
using HERE.Analytics.Util;

namespace HERE.Analytics
{
    /// <summary>
    /// Implementations own disposable resources, so callers must dispose the client when they stop
    /// using it.
    /// </summary>
    internal interface IClient : IDisposable
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:HERE.Analytics.IClient"/> is running.
        /// </summary>
        /// <value><c>true</c> if running; otherwise, <c>false</c>.</value>
        bool Running { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:HERE.Analytics.IClient"/> is online.
        /// </summary>
        /// <value><c>true</c> if is online; otherwise, <c>false</c>.</value>
        bool IsOnline { get; set; }

        /// <summary>
        /// Capture an event then start Flush with blocking queue.
        /// </summary>
        /// <returns>The async.</returns>
        /// <param name="userId">User identifier.</param>
        /// <param name="hereSessionId">Identifier for the here session.</param>
        /// <param name="eventName">Event name.</param>
        /// <param name="properties">Properties how to see.</param>
        /// <param name="options">Options.</param>
        void Track(string userId, string hereSessionId, string eventName, SerializeableDictionary properties, Options options);

        /// <summary>
        /// Flush events to the service.
        /// </summary>
        /// <returns>The async.</returns>
        Task FlushAsync();

        /// <summary>
        /// Loads persistent event's package from storage.
        /// </summary>
        Task RefreshPersistentSendQueueAsync();

        /// <summary>
        /// Clears the sending queue.
        /// </summary>
        void ClearSendingQueue();
    }
}

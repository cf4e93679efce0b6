using System;
using System.Threading.Tasks;
using HERE.Analytics.Cache;
using HERE.Analytics.Flush;
using HERE.Analytics.Model;
using HERE.Analytics.Request;

namespace HERE.Analytics
{
    /// <summary>
    /// Queues track events and sends them in batches to the analytics host while the session runs
    /// and the device is online; the queue is kept in local storage between runs.
    /// </summary>
    internal class Client : IClient
    {
        private const string SendQueueFile = "analytics_send_queue";
        private const int SendQueueSize = 20;
        private const int MaxQueueSize = 1000;
        private const int AutoRetryCount = 3;
        private static readonly TimeSpan MaxQueueTime = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan RefreshPersistentSendQueueInterval = TimeSpan.FromSeconds(30);

        private readonly HttpRequestHandler _requestHandler;
        private readonly BatchedFlushHandler _flushHandler;
        private bool _running;
        private bool _isOnline = true;

        internal Client(string writeKey, Config configuration, IPlatformInformationService platformService)
        {
            _requestHandler = new HttpRequestHandler(configuration.Host);
            _flushHandler = new BatchedFlushHandler(
                new PackageService(writeKey),
                _requestHandler,
                SendQueueSize,
                MaxQueueTime,
                MaxQueueSize,
                false,
                RefreshPersistentSendQueueInterval,
                AutoRetryCount,
                new PersistentCache<BaseAnalyticsEvent>(SendQueueFile, BaseAnalyticsEvent.DeserializeFrom));
        }

        /// <summary>
        /// Sending runs while the session runs; events tracked meanwhile wait in the queue.
        /// </summary>
        public bool Running
        {
            get { return _running; }
            set
            {
                _running = value;
                _flushHandler.Running = _running && _isOnline;
            }
        }

        /// <summary>
        /// Offline, sending pauses and the events stay queued.
        /// </summary>
        public bool IsOnline
        {
            get { return _isOnline; }
            set
            {
                _isOnline = value;
                _flushHandler.Running = _running && _isOnline;
            }
        }

        public void Track(string userId, string hereSessionId, string eventName, SerializeableDictionary properties, Options options)
        {
            _flushHandler.Process(new Track(userId, hereSessionId, eventName, properties, options));
        }

        public Task FlushAsync()
        {
            return _flushHandler.FlushAsync();
        }

        public Task RefreshPersistentSendQueueAsync()
        {
            return _flushHandler.RefreshPersistentSendQueueAsync();
        }

        public void ClearSendingQueue()
        {
            _flushHandler.ClearQueue();
        }

        public void Dispose()
        {
            _flushHandler.Dispose();
            _requestHandler.Dispose();
        }
    }
}

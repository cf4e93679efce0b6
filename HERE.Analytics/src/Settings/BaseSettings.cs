using System;
using System.Threading.Tasks;
using HERE.Analytics.Util;

namespace HERE.Analytics.Settings
{
    /// <summary>
    /// Analytics settings kept in <see cref="SettingsData"/>; subclasses load and save it. A user
    /// id exists only while the user has not opted out.
    /// </summary>
    internal abstract class BaseSettings : ISettings
    {
        protected SettingsData _data = new SettingsData();
        protected Task _initTask;

        private readonly object _initLock = new object();
        private readonly string _hereSessionId = Guid.NewGuid().ToString();

        public string UserId
        {
            get { return _data.UserId; }
        }

        /// <summary>
        /// One id per run of the app; it is not stored.
        /// </summary>
        public string HereSessionId
        {
            get { return _hereSessionId; }
        }

        /// <summary>
        /// Opting out drops the user id; opting in again gives a new one.
        /// </summary>
        public bool OptOut
        {
            get { return _data.OptOut; }
            set
            {
                _data.OptOut = value;
                _data.UserId = value ? null : (_data.UserId ?? UserIdGenerator.GenerateUserId());
                Save();
            }
        }

        /// <summary>
        /// Loads the stored settings once; later calls return the same task.
        /// </summary>
        public Task InitializeAsync()
        {
            lock (_initLock)
            {
                if (_initTask == null)
                {
                    _initTask = InitializeCoreAsync();
                }
                return _initTask;
            }
        }

        private async Task InitializeCoreAsync()
        {
            try
            {
                await Load();
            }
            catch (Exception e)
            {
                Logger.Error("Could not load the analytics settings: " + e.Message);
            }

            if (_data == null)
            {
                _data = new SettingsData();
            }

            if (!_data.OptOut && _data.UserId == null)
            {
                _data.UserId = UserIdGenerator.GenerateUserId();
                Save();
            }
        }

        protected abstract Task Load();

        protected abstract void Save();
    }
}

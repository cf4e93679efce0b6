using System;
using System.Collections.Generic;
using System.Linq;
using Nokia.CALTATO;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Provides a thread-safe type for collecting and retrieving statistics about the map engine.
    /// </summary>
    public class MapEngineStatistics
    {
        private const string DefaultScreenNameAnalytics = "NMAA-Stats";

        /// <summary>
        /// Lazy member for thread-safe instantiation of the singleton.
        /// </summary>
        private static readonly Lazy<MapEngineStatistics> Instance =
            new Lazy<MapEngineStatistics>(() =>
                {
                    return new MapEngineStatistics();
                }
            );

        /// <summary>
        /// Lock for retrieving list of statistics.
        /// </summary>
        private readonly object eventsLock = new object();

        private readonly string screenNameAnalytics = DefaultScreenNameAnalytics;

        /// <summary>
        /// Gets the current singleton instance of the statistics type.
        /// </summary>
        public static MapEngineStatistics Current
        {
            get { return Instance.Value; }
        }

        public string ScreenNameAnalytics
        {
            get { return this.screenNameAnalytics; }
        }

        private MapEngineStatistics()
        {
            // The value is discarded; only the access matters, and it happens before the
            // repository is queried.
            var ignored = NmaaRuntime.Current.Runtime;
            StatisticsRepository nmaaStats = StatisticsRepository.Instance();
            if (nmaaStats == null)
            {
                return;
            }

            // Without a repository, or when this name is empty, the screen name stays
            // "NMAA-Stats".
            this.screenNameAnalytics = nmaaStats.NMAA_STATS_NAME;
            if (string.IsNullOrEmpty(this.screenNameAnalytics))
                this.screenNameAnalytics = DefaultScreenNameAnalytics;
        }

        /// <summary>
        /// Retrieves a list of current events, and simultaneously reset the internal statistics store.
        /// </summary>
        /// <returns>All unprocessed statistics.</returns>
        public IList<MapEngineStatisticsEvent> RetrieveEvents()
        {
            // The lock makes copy-then-clear a single step for concurrent callers of this method,
            // so no event is handed out twice.
            lock (this.eventsLock)
            {
                var result = new List<MapEngineStatisticsEvent>();

                var stats = StatisticsRepository.Instance();
                // When there is nothing to report, the result is an empty list, never null, and
                // the repository is left untouched.
                if (stats == null || stats.Statistics == null || stats.Statistics.Count == 0)
                {
                    return result;
                }

                // Null objects convert to null and are dropped here.
                result.AddRange(stats.Statistics.Select(MapEngineStatisticsEvent.FromNmaaStatisticsObject).Where(obj => !(obj == null)));
                stats.Clear();
                return result;
            }
        }
    }
}

/*
 * Keeps run statistics for the background agent as counters in Settings: successes, failures,
 * per-track-count successes and failures, summed route lengths, the longest route and the longest
 * run time. The killed counter and the per-track failure counter are raised and saved at the start
 * of a run or request, then written back to their earlier values in OnBackgroundAgentFinished.
 * They therefore stay raised only for runs that ended before reporting. Each public method ends
 * with Settings.Save, so its updates are stored together.
 */
using System;
using System.Device.Location;
using Nokia.MyRouteAgent;

namespace Drive.BackgroundAgent
{
    enum RunResult
    {
        Failure,
        TrafficUpdated,
        TrafficNotUpdated,
    }

    class Statistics
    {
        /// <summary>
        /// Taken when the instance is created in the agent constructor; run time is measured from
        /// here.
        /// </summary>
        readonly DateTimeOffset runStartTime = DateTimeOffset.UtcNow;

        public void InitializeRunStatisticsOnStartup()
        {
            IncreaseKilledCounters();
            Settings.Save();
        }

        /// <summary>
        /// -1 means there is nothing to restore; otherwise it holds the count from before this
        /// run's increment.
        /// </summary>
        int originalKilledCount = -1;
        const string killedCountSetting = "BackgroundAgentKilledCount";

        int[] originalNTracksFailureCounts;
        const int nTracksCounterLength = 3;
        const string nTracksFailureCounterSetting = "BackgroundAgentNTracksFailureCounts";

        public void OnCommuteUpdateStarting(ICommute suggestedCommute)
        {
            // Keeps the array from before the increment for restoring; it is null when there is no
            // commute or the increment failed, and then nothing is restored.
            originalNTracksFailureCounts = IncreaseTrackCounter(nTracksFailureCounterSetting, suggestedCommute);

            Settings.Save();
        }

        public void OnBackgroundAgentFinished(RunResult result, ICommute suggestedCommute)
        {
            SetOriginalKilledCounterValues();

            // TrafficNotUpdated changes neither the success nor the failure counters.
            switch (result)
            {
                case RunResult.TrafficUpdated:
                    OnSuccess(suggestedCommute);
                    break;
                case RunResult.Failure:
                    OnFailure(suggestedCommute);
                    break;
            }

            // Stored only if this run was longer than every earlier one, through the setter.
            BackgroundAgentMaxRunTime = (DateTimeOffset.UtcNow - runStartTime).TotalSeconds;
            Settings.Save();
        }

        public void SaveTrackLengthParameters(ITrack suggestedTrack)
        {
            try
            {
                // Read first, so a null track throws before any counter changes and the catch
                // leaves the statistics untouched.
                var suggestedTrackLength = suggestedTrack.Length;

                // The count and the sum together allow an average route length.
                AddToSettingsCounter(routeLengthCountSetting, 1);
                AddToSettingsCounter(routeLengthSumSetting, suggestedTrackLength);

                CommuteMaxLength = suggestedTrackLength;

                Settings.Save();
            }
            catch (Exception)
            {
            }
        }


        const string successCount = "BackgroundAgentSuccessCount";
        const string failureCount = "BackgroundAgentFailureCount";
        const string nTracksSuccessCounterSetting = "BackgroundAgentNTracksSuccessCounts";

        const string routeLengthCountSetting = "BackgroundAgentRouteLengthSumCount";
        const string routeLengthSumSetting = "BackgroundAgentSumOfRouteLengths";

        void OnSuccess(ICommute suggestedCommute)
        {
            AddToSettingsCounter(successCount, 1);
            IncreaseTrackCounter(nTracksSuccessCounterSetting, suggestedCommute);
        }

        void OnFailure(ICommute suggestedCommute)
        {
            AddToSettingsCounter(failureCount, 1);
            IncreaseTrackCounter(nTracksFailureCounterSetting, suggestedCommute);
        }

        int[] IncreaseTrackCounter(string settingsKey, ICommute suggestedCommute)
        {
            if (suggestedCommute != null && suggestedCommute.Tracks != null)
            {
                // Slot n-1 counts commutes with n tracks, as the app reports them; commutes with 3
                // or more tracks share the last slot. Example: 5 tracks gives index 2.
                var counterListArrayIndex = Math.Min(suggestedCommute.Tracks.Count, nTracksCounterLength) - 1;
                return AddToSettingsCounter(settingsKey, 1, counterListArrayIndex, nTracksCounterLength);
            }
            else
            {
                return null;
            }
        }

        void IncreaseKilledCounters()
        {
            originalKilledCount = AddToSettingsCounter(killedCountSetting, 1);
        }

        void SetOriginalKilledCounterValues()
        {
            // Writing back the earlier values cancels the provisional increments; the finish path
            // then adds its own success or failure.
            if (originalKilledCount >= 0)
            {
                Settings.AddOrUpdateValueWithoutSaving(killedCountSetting, originalKilledCount);
                originalKilledCount = -1;
            }

            if (originalNTracksFailureCounts != null)
            {
                Settings.AddOrUpdateValueWithoutSaving(nTracksFailureCounterSetting, originalNTracksFailureCounts);
                originalNTracksFailureCounts = null;
            }
        }

        // Returns original value
        static int AddToSettingsCounter(string settingsKey, int added)
        {
            // Example: with 4 stored and 1 added, it stores 5 and returns 4.
            var counter = Settings.GetValue(settingsKey, 0);
            Settings.AddOrUpdateValueWithoutSaving(settingsKey, counter + added);
            return counter;
        }

        static void AddToSettingsCounter(string settingsKey, double added)
        {
            var counter = Settings.GetValue(settingsKey, 0.0);
            Settings.AddOrUpdateValueWithoutSaving(settingsKey, counter + added);
        }

        static int[] AddToSettingsCounter(string settingsKey, int added, int counterListArrayIndex, int counterListArrayLength)
        {
            try
            {
                // A missing array starts as zeros of the given length; the clone leaves the stored
                // array unchanged, so it can be returned as the earlier value.
                var counter = Settings.GetValue<int[]>(settingsKey, null) ?? new int[counterListArrayLength];
                int[] updatedCounter = (int[])counter.Clone();
                // The following line crashes randomly
                updatedCounter[counterListArrayIndex] += added;
               
                Settings.AddOrUpdateValueWithoutSaving(settingsKey, updatedCounter);
                return counter;
            }
            catch (Exception)
            {
                // Any failure, such as index -1 from a commute with zero tracks, returns null and
                // leaves the setting unchanged.
                return null;
            }
        }

        static double BackgroundAgentMaxRunTime
        {
            get { return Settings.GetValue("BackgroundAgentMaxRunTime", 0.0); }
            set
            {
                // Only larger values are stored, so the setting keeps the maximum seen.
                if (value <= BackgroundAgentMaxRunTime)
                    return;
                Settings.AddOrUpdateValueWithoutSaving("BackgroundAgentMaxRunTime", value);
            }
        }

        static double CommuteMaxLength 
        {
            get { return Settings.GetValue("BackgroundAgentMaxRouteLength", 0.0); }
            set
            {
                // Follows the same maximum rule for route length.
                if (value <= CommuteMaxLength)
                    return;
                Settings.AddOrUpdateValueWithoutSaving("BackgroundAgentMaxRouteLength", value);
            }
        }
    }
}

/*
 * Holds the tuning values for the live view and its map: sensor update intervals, camera frame
 * rates, default map zoom, the pause-scene frame count, animation step counts, and a minimum map
 * size for each orientation. The constructor assigns defaults through the public setters, then
 * lowers some of them on low-memory devices. Each public setter ignores a value equal to the
 * current one and otherwise raises PropertyChanged with its own property name. The three message
 * flags keep no state here; they read from and write to the EnablerSettings object given at
 * construction, passing this instance along on writes.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Microsoft.Phone.Info;

namespace CydeNo.OneWorld
{
    internal sealed class LiveSightSettings : INotifyPropertyChanged
    {
        private readonly EnablerSettings enablerSettings;

        /// <summary>
        /// Both sizes are computed once from the host content size at construction and never
        /// change. Portrait keeps the full width and two thirds of the height, and landscape swaps
        /// the axes. For example, 480 by 800 gives a portrait size of 480 by 533.33 and a landscape
        /// size of 533.33 by 480.
        /// </summary>
        private readonly Size minPortraitMapSize;
        private readonly Size minLandscapeMapSize;

        private double accelerometerUpdateInterval;
        private double gyroscopeUpdateInterval;
        private double compassUpdateInterval;

        private int liveSightCameraFps;
        private int liveSightMapCameraFps;
        private double liveSightMapDefaultZoomLevel;

        private int pauseSceneFramesCount;
        private bool isPauseSceneEnabled;

        private int enterLiveSightMapAnimationStepsCount;
        private int exitLiveSightMapAnimationStepsCount;
        private int enterLiveSightAnimationStepsCount;
        private int exitLiveSightAnimationStepsCount;

        internal LiveSightSettings(EnablerSettings enablerSettings)
        {
            this.enablerSettings = enablerSettings;

            double width = Application.Current.Host.Content.ActualWidth;
            double height = Application.Current.Host.Content.ActualHeight;
            minPortraitMapSize = new Size(width, (height * 2) / 3);
            minLandscapeMapSize = new Size((height * 2) / 3, width);

            // These go through the setters, but nothing can have subscribed to PropertyChanged
            // yet, so no event is raised during construction.
            AccelerometerUpdateInterval = 20; // fps @ 50Hz
            GyroscopeUpdateInterval = 20; // fps @ 50Hz
            CompassUpdateInterval = 40; // fps @ 25Hz

            LiveSightCameraFps = 40;
            LiveSightMapCameraFps = 30;
            LiveSightMapDefaultZoomLevel = 16;

            PauseSceneFramesCount = 100;
            EnterLiveSightMapAnimationStepsCount = 20;
            ExitLiveSightMapAnimationStepsCount = 15;
            EnterLiveSightAnimationStepsCount = 35;
            ExitLiveSightAnimationStepsCount = 35;

            // DeviceTotalMemory is in bytes, and the integer division by 1024 * 1024 turns it into
            // whole mebibytes, rounded down. A device reporting 512 or less gets 22 fps for both
            // cameras and 50 pause frames instead of 40, 30 and 100.
            var memory = DeviceStatus.DeviceTotalMemory / (1024 * 1024);
            if (memory <= 512)
            {
                LiveSightCameraFps = 22;
                LiveSightMapCameraFps = 22;
                PauseSceneFramesCount = 50;
            }

            // This is derived once from the final frame count and written to the field directly,
            // so no event fires. A later change to PauseSceneFramesCount does not update this
            // flag; it changes only through its own setter.
            isPauseSceneEnabled = (PauseSceneFramesCount != 0);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public double CompassUpdateInterval
        {
            get { return compassUpdateInterval; }
            set
            {
                // double.Equals is used here rather than ==. It treats NaN as equal to NaN, so
                // assigning NaN twice raises the event only once.
                if (value.Equals(compassUpdateInterval))
                {
                    return;
                }

                compassUpdateInterval = value;
                OnCurrentPropertyChanged();
            }
        }

        public double AccelerometerUpdateInterval
        {
            get { return accelerometerUpdateInterval; }
            set
            {
                if (value.Equals(accelerometerUpdateInterval))
                {
                    return;
                }

                accelerometerUpdateInterval = value;
                OnCurrentPropertyChanged();
            }
        }

        public double GyroscopeUpdateInterval
        {
            get { return gyroscopeUpdateInterval; }
            set
            {
                if (value.Equals(gyroscopeUpdateInterval))
                {
                    return;
                }

                gyroscopeUpdateInterval = value;
                OnCurrentPropertyChanged();
            }
        }

        public int LiveSightMapCameraFps
        {
            get { return liveSightMapCameraFps; }
            set
            {
                if (value == liveSightMapCameraFps)
                {
                    return;
                }

                liveSightMapCameraFps = value;
                OnCurrentPropertyChanged();
            }
        }

        public int LiveSightCameraFps
        {
            get { return liveSightCameraFps; }
            set
            {
                if (value == liveSightCameraFps)
                {
                    return;
                }

                liveSightCameraFps = value;
                OnCurrentPropertyChanged();
            }
        }

        public double LiveSightMapDefaultZoomLevel
        {
            get { return liveSightMapDefaultZoomLevel; }
            set
            {
                if (value.Equals(liveSightMapDefaultZoomLevel))
                {
                    return;
                }

                liveSightMapDefaultZoomLevel = value;
                OnCurrentPropertyChanged();
            }
        }

        public int EnterLiveSightMapAnimationStepsCount
        {
            get { return enterLiveSightMapAnimationStepsCount; }
            set
            {
                if (value == enterLiveSightMapAnimationStepsCount)
                {
                    return;
                }

                enterLiveSightMapAnimationStepsCount = value;
                OnCurrentPropertyChanged();
            }
        }

        public int ExitLiveSightMapAnimationStepsCount
        {
            get { return exitLiveSightMapAnimationStepsCount; }
            set
            {
                if (value == exitLiveSightMapAnimationStepsCount)
                {
                    return;
                }

                exitLiveSightMapAnimationStepsCount = value;
                OnCurrentPropertyChanged();
            }
        }

        public int EnterLiveSightAnimationStepsCount
        {
            get { return enterLiveSightAnimationStepsCount; }
            set
            {
                if (value == enterLiveSightAnimationStepsCount)
                {
                    return;
                }

                enterLiveSightAnimationStepsCount = value;
                OnCurrentPropertyChanged();
            }
        }

        public int ExitLiveSightAnimationStepsCount
        {
            get { return exitLiveSightAnimationStepsCount; }
            set
            {
                if (value == exitLiveSightAnimationStepsCount)
                {
                    return;
                }

                exitLiveSightAnimationStepsCount = value;
                OnCurrentPropertyChanged();
            }
        }

        public int PauseSceneFramesCount
        {
            get { return pauseSceneFramesCount; }
            set
            {
                if (value == pauseSceneFramesCount)
                {
                    return;
                }

                pauseSceneFramesCount = value;
                OnCurrentPropertyChanged();
            }
        }

        public bool IsPauseSceneEnabled
        {
            get { return isPauseSceneEnabled; }
            set
            {
                if (value == isPauseSceneEnabled)
                {
                    return;
                }

                isPauseSceneEnabled = value;
                OnCurrentPropertyChanged();
            }
        }

        internal Size MinimumLiveSightSize
        {
            get
            {
                // The orientation is checked on every read, so the result follows the current
                // orientation even though both sizes were fixed at construction.
                if (ScreenHelper.IsLandscape)
                {
                    return minLandscapeMapSize;
                }
                return minPortraitMapSize;
            }
        }

        internal bool IsTiltMessageEnabled
        {
            // This class stores no copy of these three flags and raises no PropertyChanged for
            // them. Any change notification depends on EnablerSettings, which receives this
            // instance as the second argument.
            get { return enablerSettings.IsTiltMessageEnabled; }
            set { enablerSettings.SetIsTiltMessageEnabled(value, this); }
        }

        internal bool IsDragMessageEnabled
        {
            get { return enablerSettings.IsDragMessageEnabled; }
            set { enablerSettings.SetIsDragMessageEnabled(value, this); }
        }

        internal bool IsPauseSceneMessageEnabled
        {
            get { return enablerSettings.IsPauseSceneMessageEnabled; }
            set { enablerSettings.SetIsPauseSceneMessageEnabled(value, this); }
        }

        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            // The handler is copied to a local so that an unsubscribe between the null check and
            // the call cannot leave it null. An empty property name raises nothing.
            if (handler != null && !string.IsNullOrEmpty(propertyName))
            {
                try
                {
                    // Any exception from a subscriber is swallowed, so the property setter that
                    // raised the event always completes. If one subscriber throws, subscribers
                    // after it in the invocation list are not called for that change.
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
                catch (Exception)
                {
                }
            }
        }

        private void OnCurrentPropertyChanged([CallerMemberName] string caller = "")
        {
            // CallerMemberName supplies the name of the calling property. A call from the
            // PauseSceneFramesCount setter, for example, passes "PauseSceneFramesCount", which is
            // the name bindings match on.
            OnPropertyChanged(caller);
        }
    }
}

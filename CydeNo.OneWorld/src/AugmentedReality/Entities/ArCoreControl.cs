using CydeNo.OneWorld.AugmentedReality.Services;

namespace CydeNo.OneWorld.AugmentedReality.Entities
{
    /// <summary>
    /// The device side of the AR experience: the camera and the sensors it runs on. The flag of the
    /// sensor calls says whether the camera follows the sensors.
    /// </summary>
    internal class ArCoreControl
    {
        private readonly Camera camera;
        private readonly Sensors sensors;

        public ArCoreControl(LiveSightSettings settings, ILocationSource locationSource, CompassService compassService)
        {
            this.camera = new Camera(settings);
            this.sensors = new Sensors(settings, locationSource, compassService);
            this.camera.CameraStatusChanged += status =>
            {
                var handler = this.CameraStatusChanged;
                if (handler != null)
                {
                    handler(status);
                }
            };
        }

        public event Camera.CameraStatusHandler CameraStatusChanged;

        public Camera.Status CameraStatus
        {
            get { return this.camera.CurrentStatus; }
        }

        /// <summary>
        /// Starts the sensors, and the camera when asked and not already running.
        /// </summary>
        public void StartSensors(Sensors.Sensor sensorSet, bool withCamera)
        {
            this.sensors.Start(sensorSet);
            if (withCamera && !this.camera.IsAlive && !this.camera.IsStarting)
            {
                this.camera.StartAsync(this.camera.Orientation);
            }
        }

        /// <summary>
        /// Stops the sensors and the camera.
        /// </summary>
        public void StopSensors(Sensors.Sensor sensorSet)
        {
            this.sensors.Stop(sensorSet);
            this.camera.Stop();
        }

        public void SuspendSensors(Sensors.Sensor sensorSet, bool withCamera)
        {
            this.sensors.Suspend(sensorSet);
            if (withCamera)
            {
                this.camera.Suspend();
            }
        }

        public void ResumeSensors(Sensors.Sensor sensorSet, bool withCamera)
        {
            this.sensors.Resume(sensorSet);
            if (withCamera)
            {
                this.camera.Resume();
            }
        }
    }
}

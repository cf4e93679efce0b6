namespace CydeNo.OneWorld
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using Microsoft.Phone.Controls;
    using Microsoft.Devices.Sensors;
    using Microsoft.Phone.Maps.Controls;
    using Microsoft.Xna.Framework;
    using global::OneWorld.Lib.PalApi.Common;
    using global::OneWorld.Lib.MapExtensions;

    internal partial class DebugPage : PhoneApplicationPage
    {
        public DebugPage()
        {
        }
    }

    /// <summary>
    /// Choices for how a view animates in when activated.
    /// </summary>
    public enum ActivationAnimation
    {
        None,
        Cropping, 
        Rotate,
        Slicing,
        Default = Cropping,
    }

    /// <summary>
    /// Parameterless callback with no result.
    /// </summary>
    internal delegate void EmptyHandler();

    /// <summary>
    /// A compass reading is exposed through this interface rather than a sensor type. Any
    /// implementation can then supply the values.
    /// </summary>
    internal interface ICompassReading
    {
        /// <summary>
        /// The heading accuracy in degrees.
        /// </summary>
        double HeadingAccuracy { get; }

        /// <summary>
        /// The compass reading in degrees, corrected for the location of the magnetic north pole.  
        /// </summary>
        double MagneticHeading { get; }

        /// <summary>
        /// The three-dimensional vector reading from the magnetometer for each axis, in micro-Teslas (µT).
        /// </summary>
        Vector3 MagnetometerReading { get; }

        /// <summary>
        /// The time the compass read the sensor data.
        /// </summary>
        DateTimeOffset Timestamp { get; }

        /// <summary>
        /// The compass reading in degrees, corrected for the location of the magnetic north pole and relative to the geographic north pole.
        /// </summary>
        double TrueHeading { get; }
    }

    /// <summary>
    /// Readings are obtained through this source rather than from the device sensor directly.
    /// Callers should check IsSupported and IsDataValid before relying on CurrentValue.
    /// </summary>
    internal interface ICompassSource
    {
        /// <summary>
        /// Event that is raised when the compass value changes
        /// </summary>
        event EventHandler<ICompassReading> CurrentValueChanged;

        /// <summary>
        /// The current compass reading.
        /// </summary>
        ICompassReading CurrentValue { get; }

        /// <summary>
        /// Gets a value that indicates whether or not the compass currently has valid data.
        /// </summary>
        bool IsDataValid { get; }

        /// <summary>
        /// Gets a value that indicates whether or not the compass is supported on the current device.
        /// </summary>
        bool IsSupported { get; }

        /// <summary>
        /// Gets or sets the minimum time interval between compass burst reads.
        /// </summary>
        TimeSpan TimeBetweenUpdates { get; set; }

        /// <summary>
        /// This method starts a compass reading burst. 
        /// </summary>
        void Start();

        /// <summary>
        /// This method stops a compass reading burst and can throw an InvalidOperationException.
        /// </summary>
        void Stop();
    }
}

// Stand-in for the phone platform: device information, network state, sensors, camera and vibration (Microsoft.Phone.Info, Microsoft.Phone.Net.NetworkInformation, Microsoft.Devices, Windows.Phone.Devices.Power, Windows.Graphics.Display).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using SysNet = System.Net.NetworkInformation;

namespace Microsoft.Phone.Info
{
    public enum PowerSource { Battery, External }

    /// <summary>The device is the machine the host runs on; memory figures are this process's.</summary>
    public static class DeviceStatus
    {
        public static string DeviceName => System.Environment.MachineName;
        public static string DeviceManufacturer => "Stand-in";
        public static string DeviceFirmwareVersion => System.Environment.OSVersion.VersionString;
        public static string DeviceHardwareVersion => System.Environment.ProcessorCount + " cores";
        public static long DeviceTotalMemory => GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
        public static long ApplicationCurrentMemoryUsage => Process.GetCurrentProcess().WorkingSet64;
        public static long ApplicationPeakMemoryUsage => Process.GetCurrentProcess().PeakWorkingSet64;
        public static long ApplicationMemoryUsageLimit => GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
        public static PowerSource PowerSource => Windows.Phone.Devices.Power.Battery.OnBattery ? PowerSource.Battery : PowerSource.External;
        public static event EventHandler PowerSourceChanged;
    }

    public static class DeviceExtendedProperties
    {
        static object Read(string name)
        {
            switch (name)
            {
                case "DeviceName": return DeviceStatus.DeviceName;
                case "DeviceManufacturer": return DeviceStatus.DeviceManufacturer;
                case "DeviceFirmwareVersion": return DeviceStatus.DeviceFirmwareVersion;
                case "DeviceHardwareVersion": return DeviceStatus.DeviceHardwareVersion;
                case "DeviceTotalMemory": return DeviceStatus.DeviceTotalMemory;
                case "ApplicationCurrentMemoryUsage": return DeviceStatus.ApplicationCurrentMemoryUsage;
                case "ApplicationPeakMemoryUsage": return DeviceStatus.ApplicationPeakMemoryUsage;
                case "DeviceUniqueId":
                    using (var sha = System.Security.Cryptography.SHA1.Create())
                        return sha.ComputeHash(Encoding.UTF8.GetBytes(System.Environment.MachineName + "/" + System.Environment.UserName));
                default: return null;
            }
        }

        public static object GetValue(string propertyName) => Read(propertyName) ?? throw new ArgumentOutOfRangeException(nameof(propertyName));
        public static bool TryGetValue(string propertyName, out object propertyValue) => (propertyValue = Read(propertyName)) != null;
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType
    {
        None = 0, Unknown = 1, Ethernet = 6, TokenRing = 9, Fddi = 15, BasicIsdn = 20, PrimaryIsdn = 21, Ppp = 23, Loopback = 24,
        Ethernet3Megabit = 26, Slip = 28, Atm = 37, GenericModem = 48, FastEthernetT = 62, Isdn = 63, FastEthernetFx = 69,
        Wireless80211 = 71, AsymmetricDsl = 94, RateAdaptDsl = 95, SymmetricDsl = 96, VeryHighSpeedDsl = 97, IPOverAtm = 114,
        GigabitEthernet = 117, Tunnel = 131, MultiRateSymmetricDsl = 143, HighPerformanceSerialBus = 144, MobileBroadbandGsm = 145, MobileBroadbandCdma = 146
    }
    public enum NetworkInterfaceSubType { Unknown, Cellular_GPRS, Cellular_1XRTT, Cellular_EVDO, Cellular_EDGE, Cellular_3G, Cellular_HSPA, Cellular_EVDV, Desktop_PassThru, WiFi, Cellular_LTE, Cellular_EHRPD }
    public enum ConnectState { Disconnected, Connected }
    [Flags] public enum NetworkCharacteristics { None = 0, Roaming = 1 }
    public enum NetworkNotificationType { InterfaceConnected, InterfaceDisconnected, CharacteristicUpdate }

    public sealed class NetworkInterfaceInfo
    {
        internal NetworkInterfaceInfo(SysNet.NetworkInterface n)
        {
            InterfaceName = n.Name;
            Description = n.Description;
            InterfaceType = (NetworkInterfaceType)(int)n.NetworkInterfaceType;
            InterfaceSubtype = n.NetworkInterfaceType == SysNet.NetworkInterfaceType.Wireless80211 ? NetworkInterfaceSubType.WiFi : NetworkInterfaceSubType.Desktop_PassThru;
            InterfaceState = n.OperationalStatus == SysNet.OperationalStatus.Up ? ConnectState.Connected : ConnectState.Disconnected;
            Bandwidth = (int)Math.Min(int.MaxValue, Math.Max(0, n.Speed / 1000));
        }
        public string InterfaceName { get; }
        public string Description { get; }
        public NetworkInterfaceType InterfaceType { get; }
        public NetworkInterfaceSubType InterfaceSubtype { get; }
        public ConnectState InterfaceState { get; }
        public NetworkCharacteristics Characteristics => NetworkCharacteristics.None;
        public int Bandwidth { get; }
    }

    /// <summary>The machine's network interfaces (loopback left out).</summary>
    public sealed class NetworkInterfaceList : IEnumerable<NetworkInterfaceInfo>
    {
        public IEnumerator<NetworkInterfaceInfo> GetEnumerator() => SysNet.NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.NetworkInterfaceType != SysNet.NetworkInterfaceType.Loopback).Select(n => new NetworkInterfaceInfo(n)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class NetworkNotificationEventArgs : EventArgs
    {
        public NetworkNotificationEventArgs(NetworkInterfaceInfo networkInterface, NetworkNotificationType notificationType) { NetworkInterface = networkInterface; NotificationType = notificationType; }
        public NetworkInterfaceInfo NetworkInterface { get; }
        public NetworkNotificationType NotificationType { get; }
    }

    /// <summary>Network state of the machine the host runs on (no cellular data).</summary>
    public static class DeviceNetworkInformation
    {
        static EventHandler<NetworkNotificationEventArgs> changed;
        static bool hooked;

        public static bool IsNetworkAvailable => SysNet.NetworkInterface.GetIsNetworkAvailable();
        // The phone's Wi-Fi radio counts as switched on while the machine has a connection of any kind.
        public static bool IsWiFiEnabled => new NetworkInterfaceList().Any(n => n.InterfaceType != NetworkInterfaceType.Loopback && n.InterfaceState == ConnectState.Connected);
        public static bool IsCellularDataEnabled => false;
        public static bool IsCellularDataRoamingEnabled => false;
        public static string CellularMobileOperator => "";

        public static event EventHandler<NetworkNotificationEventArgs> NetworkAvailabilityChanged
        {
            add
            {
                changed += value;
                if (hooked) return;
                hooked = true;
                SysNet.NetworkChange.NetworkAvailabilityChanged += (s, e) =>
                {
                    var info = new NetworkInterfaceList().FirstOrDefault();
                    changed?.Invoke(null, new NetworkNotificationEventArgs(info, e.IsAvailable ? NetworkNotificationType.InterfaceConnected : NetworkNotificationType.InterfaceDisconnected));
                };
            }
            remove => changed -= value;
        }
    }

    public static class NetworkInterface
    {
        /// <summary>Type of the first connected interface, or None.</summary>
        public static NetworkInterfaceType NetworkInterfaceType => new NetworkInterfaceList().FirstOrDefault(n => n.InterfaceState == ConnectState.Connected)?.InterfaceType ?? NetworkInterfaceType.None;
        public static bool GetIsNetworkAvailable() => SysNet.NetworkInterface.GetIsNetworkAvailable();
    }
}

namespace Microsoft.Xna.Framework
{
    public struct Vector3
    {
        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
        public float X;
        public float Y;
        public float Z;
        public float Length() => (float)Math.Sqrt(X * X + Y * Y + Z * Z);
    }

    public struct Vector2
    {
        public Vector2(float x, float y) { X = x; Y = y; }
        public float X;
        public float Y;
    }

    /// <summary>The files shipped with the program, by their path in the package ('\' or '/' between folders).</summary>
    public static class TitleContainer
    {
        public static Stream OpenStream(string name)
            => System.Windows.Xaml.XamlLoader.OpenResource(new Uri(name.Replace('\\', '/'), UriKind.Relative)) ?? throw new FileNotFoundException("No file " + name + " in the program.", name);
    }
}

namespace Microsoft.Xna.Framework.Audio
{
    /// <summary>A sound read from a wave file; the host has no speaker, so playing it is silent.</summary>
    public sealed class SoundEffect
    {
        SoundEffect(TimeSpan duration) { Duration = duration; }
        public TimeSpan Duration { get; }

        /// <summary>Reads a PCM wave file: its length comes from the format and data chunks.</summary>
        public static SoundEffect FromStream(Stream stream)
        {
            var r = new BinaryReader(stream);
            if (new string(r.ReadChars(4)) != "RIFF") throw new ArgumentException("Not a wave file.", nameof(stream));
            r.ReadInt32();
            if (new string(r.ReadChars(4)) != "WAVE") throw new ArgumentException("Not a wave file.", nameof(stream));
            int bytesPerSecond = 0;
            while (true)
            {
                string id = new string(r.ReadChars(4));
                int size = r.ReadInt32();
                if (id == "fmt ") { var fmt = r.ReadBytes(size); bytesPerSecond = BitConverter.ToInt32(fmt, 8); }
                else if (id == "data") return new SoundEffect(TimeSpan.FromSeconds(bytesPerSecond > 0 ? (double)size / bytesPerSecond : 0));
                else r.ReadBytes(size);
            }
        }

        public bool Play() => true;
    }
}

namespace Microsoft.Devices
{
    public enum DeviceType { Device, Emulator }
    public enum CameraType { Primary, FrontFacing }

    public static class Environment
    {
        /// <summary>The stand-in is no phone.</summary>
        public static DeviceType DeviceType => DeviceType.Emulator;
    }

    public sealed class VibrateController
    {
        public static VibrateController Default { get; } = new VibrateController();
        /// <summary>When the current vibration ends (nothing vibrates here).</summary>
        public DateTime VibratingUntil { get; private set; }
        public void Start(TimeSpan duration) => VibratingUntil = DateTime.UtcNow + duration;
        public void Stop() => VibratingUntil = DateTime.UtcNow;
    }

    public class CameraOperationCompletedEventArgs : EventArgs
    {
        public CameraOperationCompletedEventArgs(bool succeeded, Exception exception) { Succeeded = succeeded; Exception = exception; }
        public bool Succeeded { get; }
        public Exception Exception { get; }
    }

    /// <summary>No camera on the host: no camera type is supported and initializing fails.</summary>
    public abstract class Camera : IDisposable
    {
        public static bool IsCameraTypeSupported(CameraType type) => false;
        public CameraType CameraType { get; protected set; }
        public event EventHandler<CameraOperationCompletedEventArgs> Initialized;
        protected void RaiseInitialized() => Initialized?.Invoke(this, new CameraOperationCompletedEventArgs(false, new InvalidOperationException("No camera.")));
        public void Dispose() { }
    }

    public sealed class PhotoCamera : Camera
    {
        public PhotoCamera() : this(CameraType.Primary) { }
        public PhotoCamera(CameraType type)
        {
            CameraType = type;
            System.Windows.Deployment.Current.Dispatcher.BeginInvoke(RaiseInitialized);
        }
    }
}

namespace Microsoft.Devices.Sensors
{
    public interface ISensorReading { DateTimeOffset Timestamp { get; } }

    public class SensorReadingEventArgs<T> : EventArgs where T : ISensorReading
    {
        public T SensorReading { get; set; }
    }

    public class SensorFailedException : Exception
    {
        public SensorFailedException(string message) : base(message) { }
    }

    /// <summary>A sensor the host does not have: IsSupported is false and starting it fails.</summary>
    public abstract class SensorBase<T> : IDisposable where T : ISensorReading
    {
        public T CurrentValue { get; protected set; }
        public bool IsDataValid => false;
        public TimeSpan TimeBetweenUpdates { get; set; } = TimeSpan.FromMilliseconds(20);
        public event EventHandler<SensorReadingEventArgs<T>> CurrentValueChanged;
        public void Start() => throw new SensorFailedException(GetType().Name + " is not supported on this device.");
        public void Stop() { }
        public void Dispose() { }
    }

    public struct AccelerometerReading : ISensorReading { public DateTimeOffset Timestamp { get; set; } }
    public struct CompassReading : ISensorReading
    {
        public DateTimeOffset Timestamp { get; set; }
        public double HeadingAccuracy { get; set; }
        public double MagneticHeading { get; set; }
        public double TrueHeading { get; set; }
        public Vector3 MagnetometerReading { get; set; }
    }
    public struct GyroscopeReading : ISensorReading { public DateTimeOffset Timestamp { get; set; } }
    public struct MotionReading : ISensorReading { public DateTimeOffset Timestamp { get; set; } }

    public sealed class Accelerometer : SensorBase<AccelerometerReading> { public static bool IsSupported => false; }
    public sealed class Gyroscope : SensorBase<GyroscopeReading> { public static bool IsSupported => false; }
    public sealed class Motion : SensorBase<MotionReading> { public static bool IsSupported => false; }
    public sealed class Compass : SensorBase<CompassReading>
    {
        public static bool IsSupported => false;
    }
}

namespace Windows.Phone.Devices.Power
{
    /// <summary>The host's battery (Linux power supply), or a full one when it has none.</summary>
    public sealed class Battery
    {
        static readonly string Dir = Directory.Exists("/sys/class/power_supply") ? Directory.GetDirectories("/sys/class/power_supply", "BAT*").FirstOrDefault() : null;
        public static Battery GetDefault() => new Battery();
        internal static bool OnBattery => Dir != null && File.Exists(Path.Combine(Dir, "status")) && File.ReadAllText(Path.Combine(Dir, "status")).Trim() == "Discharging";
        public int RemainingChargePercent
            => Dir != null && int.TryParse(File.ReadAllText(Path.Combine(Dir, "capacity")).Trim(), out int p) ? p : 100;
        public event EventHandler<object> RemainingChargePercentChanged;
    }
}

namespace Windows.Graphics.Display
{
    [Flags] public enum DisplayOrientations { None = 0, Landscape = 1, Portrait = 2, LandscapeFlipped = 4, PortraitFlipped = 8 }
    public enum ResolutionScale { Invalid = 0, Scale100Percent = 100, Scale150Percent = 150, Scale160Percent = 160 }
    public delegate void DisplayPropertiesEventHandler(object sender);

    /// <summary>The display the phone frame is drawn on: portrait at the phone's standard density.</summary>
    public static class DisplayProperties
    {
        public static float LogicalDpi => 96f;
        public static ResolutionScale ResolutionScale => ResolutionScale.Scale100Percent;
        public static DisplayOrientations CurrentOrientation { get; internal set; } = DisplayOrientations.Portrait;
        public static event DisplayPropertiesEventHandler OrientationChanged;
    }
}

// Stand-in for the native vendor components beside the engine: device registry, OEM shared folder, cell radio and analytics registry.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace NokiaRegistryUtils
{
    /// <summary>The units of the app settings' unit picker (metric, imperial UK, imperial US, in that order); metric distances are in kilometres.</summary>
    public enum UnitSystem
    {
        Metric = 0,
        Imperial = 1,
        USCustomary = 2,
        None = 3,
        Kilometers = Metric,
        Feet = 5,
        Yards = 6,
        ImperialUK = 7,
        ImperialUS = 8,
    }

    /// <summary>The device registry values the apps keep, stored in PHONE_ISOLATED_STORAGE/registry.json.</summary>
    public static class Registry
    {
        private static readonly object Sync = new object();

        internal static string Folder
        {
            get
            {
                var root = Environment.GetEnvironmentVariable("PHONE_ISOLATED_STORAGE");
                return string.IsNullOrEmpty(root) ? Path.Combine(Directory.GetCurrentDirectory(), "IsolatedStorage") : root;
            }
        }

        private static string FilePath { get { return Path.Combine(Folder, "registry.json"); } }

        internal static string Get(string key)
        {
            lock (Sync)
            {
                if (!File.Exists(FilePath)) return null;
                var values = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath));
                string v;
                return values != null && values.TryGetValue(key, out v) ? v : null;
            }
        }

        internal static void Set(string key, string value)
        {
            lock (Sync)
            {
                Directory.CreateDirectory(Folder);
                var values = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) : null;
                values = values ?? new Dictionary<string, string>();
                values[key] = value;
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
            }
        }

        public static string GetLastKnownPosition() { return Get("LastKnownPosition"); }
        public static void SetLastKnownPosition(string value) { Set("LastKnownPosition", value); }
        public static long GetMapUpdatePopupTimestamp() { long t; return long.TryParse(Get("MapUpdatePopupTimestamp"), out t) ? t : 0; }
        public static void SetMapUpdatePopupTimestamp(long value) { Set("MapUpdatePopupTimestamp", value.ToString()); }
        public static UnitSystem GetUnitSystem() { UnitSystem u; return Enum.TryParse(Get("UnitSystem"), out u) ? u : UnitSystem.None; }
        public static void SetUnitSystem(UnitSystem value) { Set("UnitSystem", value.ToString()); }
        public static string GetLastSuccessfulFeedbackTime(string projectId) { return Get("LastSuccessfulFeedbackTime." + projectId); }
    }
}

namespace NokiaAnalyticsNative
{
    /// <summary>Reads the device registry; a value never written is null.</summary>
    public class CNARegistryBridge
    {
        public string GetRegistryValue(string path, string name) { return NokiaRegistryUtils.Registry.Get(path + "\\" + name); }
    }
}

namespace HereAccountPhoneNative
{
    /// <summary>
    /// The OEM shared folder: files under PHONE_ISOLATED_STORAGE/oem-shared. The device has no OEM key
    /// service, so GetNoaKey answers null.
    /// </summary>
    public class COemSharedFolder
    {
        private static string PathOf(string name)
        {
            return Path.Combine(NokiaRegistryUtils.Registry.Folder, "oem-shared", name.Replace('\\', '/').TrimStart('/'));
        }

        public byte[] ReadData(string name) { var p = PathOf(name); return File.Exists(p) ? File.ReadAllBytes(p) : null; }

        public void WriteData(string name, byte[] data)
        {
            var p = PathOf(name);
            Directory.CreateDirectory(Path.GetDirectoryName(p));
            File.WriteAllBytes(p, data);
        }

        public string ReadNoaData(string name, int bufferSize, out int receivedBufferSize, out int receivedDataSize)
        {
            var data = ReadData(name);
            receivedBufferSize = receivedDataSize = data == null ? 0 : data.Length;
            return data == null ? null : System.Text.Encoding.UTF8.GetString(data);
        }

        public string GetNoaKey(string imei, int length, out int receivedBufferSize, out int receivedDataSize)
        {
            receivedBufferSize = receivedDataSize = 0;
            return null;
        }
    }

    /// <summary>The cell radio: the stand-in phone has no modem, so the IMEI is empty.</summary>
    public class Cellcore
    {
        public static Cellcore Factory() { return new Cellcore(); }
        public event EventHandler IMEIRetrieved;
        public void FetchOnlyIMEI() { var h = IMEIRetrieved; if (h != null) h(this, EventArgs.Empty); }
        public string GetIMEI() { return string.Empty; }
        public void Shutdown() { }
    }
}

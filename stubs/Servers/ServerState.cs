// Stand-in for the outside servers: where the replacement servers keep their state. With the setting SERVERS_STATE
// (a folder) a server keeps its state in a JSON file there, read when the server is made and written after each
// change, so it outlives the start program's process as a real server's state outlives the phone's restarts;
// without the setting the state is kept in memory only.
using System;
using System.IO;
using System.Text.Json;

namespace Servers
{
    internal static class ServerState
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>The state kept under the name, or the given empty state when none is kept.</summary>
        public static T Load<T>(string name, T empty)
        {
            var file = FileOf(name);
            return file != null && File.Exists(file) ? JsonSerializer.Deserialize<T>(File.ReadAllText(file), Options) : empty;
        }

        public static void Save<T>(string name, T state)
        {
            var file = FileOf(name);
            if (file == null)
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, JsonSerializer.Serialize(state, Options));
        }

        private static string FileOf(string name)
        {
            var folder = Environment.GetEnvironmentVariable("SERVERS_STATE");
            return string.IsNullOrEmpty(folder) ? null : Path.Combine(Path.GetFullPath(folder), name);
        }
    }
}

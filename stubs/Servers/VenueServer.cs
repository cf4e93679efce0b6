// Stand-in for the venue CDN (cdn.example) that the maps app's indoor maps (CydeNo.OneWorld's VenueService, BuildingsIndexManager)
// read: /p/d/mdoors/fbld_gz/<name>.json.gz answers the file <name>.json of the data folder stubs/Servers/Venues
// gzipped, with its time as Last-Modified (a HEAD answers the headers only); index_bb.json lists the buildings'
// boxes. Other paths (the floor tiles) answer 404.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;

namespace Servers
{
    public sealed class VenueServer : ReplacementServer
    {
        private static readonly Regex BuildingFile = new Regex(@"^/p/d/mdoors/fbld_gz/([A-Za-z0-9_\-]+)\.json\.gz$");

        public override IEnumerable<string> Hosts { get { return new[] { "cdn.example" }; } }

        /// <summary>The data folder: Venues beside this file in the repo, found upwards from the built assembly.</summary>
        public static string DataFolder
        {
            get
            {
                for (var dir = new DirectoryInfo(Path.GetDirectoryName(typeof(VenueServer).Assembly.Location)); dir != null; dir = dir.Parent)
                {
                    var folder = Path.Combine(dir.FullName, "stubs", "Servers", "Venues");
                    if (Directory.Exists(folder))
                        return folder;
                }
                return null;
            }
        }

        public override ServerResponse Handle(ServerRequest request)
        {
            var match = BuildingFile.Match(request.Path);
            var folder = DataFolder;
            var file = match.Success && folder != null ? Path.Combine(folder, match.Groups[1].Value + ".json") : null;
            if (file == null || !File.Exists(file) || (request.Method != "GET" && request.Method != "HEAD"))
                return ServerResponse.Text(404, "", "text/plain");
            var response = new ServerResponse { ContentType = "application/x-gzip" };
            response.Headers["Last-Modified"] = File.GetLastWriteTimeUtc(file).ToString("R", CultureInfo.InvariantCulture);
            if (request.Method == "GET")
            {
                using (var zipped = new MemoryStream())
                {
                    using (var gzip = new GZipStream(zipped, CompressionLevel.Optimal, true))
                    using (var data = File.OpenRead(file))
                        data.CopyTo(gzip);
                    response.Body = zipped.ToArray();
                }
            }
            return response;
        }
    }
}

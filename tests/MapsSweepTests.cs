using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The maps app started from the start program at a link, as the phone launches it on a first start.
    /// </summary>
    public class MapsSweepTests
    {
        [Fact]
        public void PlaceLinkOnAFirstStartShowsThePlaceOnceFirstUseIsDone()
        {
            var link = "/Protocol?uriFragment=" + Uri.EscapeDataString("places://v2.0/show/details/?latlon=52.516275,13.377704&title=Gate");
            var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\" CydeNo.App \"" + link + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            start.Environment["PHONE_ISOLATED_STORAGE"] = Path.Combine(Path.GetTempPath(), "maps-sweep-" + Guid.NewGuid().ToString("N"));
            start.Environment["PHONE_POSITION"] = "52.52,13.40";
            using (var host = Process.Start(start))
            {
                var error = host.StandardError.ReadToEndAsync();
                host.StandardInput.Write("tap DisagreeButton\nwait 1500\nshow\nquit\n");
                host.StandardInput.Close();
                var output = host.StandardOutput.ReadToEndAsync();
                Assert.True(host.WaitForExit(60000), "the start program did not end");
                var shown = output.Result + error.Result;

                Assert.Contains("page: CydeNo.UIProcess.PlaceDetails", shown);
                Assert.Contains("text: Pariser Platz 1", shown);
            }
        }
    }
}

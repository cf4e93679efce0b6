using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The maps app's jobs that rest on the phone's bindings and visual tree, done from the start program (README's
    /// command with "CydeNo.App", position in Berlin): app-bar items found by their text and running their command,
    /// rows of an item template reaching the page's command by element name, the place page's title.
    /// </summary>
    public class PhoneBindingTests
    {
        /// <summary>Starts the app, goes past first use, runs the commands and answers what the start program printed.</summary>
        private static string Run(params string[] commands)
        {
            var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\" CydeNo.App")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            start.Environment["PHONE_ISOLATED_STORAGE"] = Path.Combine(Path.GetTempPath(), "binding-" + Guid.NewGuid().ToString("N"));
            start.Environment["PHONE_POSITION"] = "52.52,13.40";
            start.Environment["LANG"] = "en_US.UTF-8";
            using (var host = Process.Start(start))
            {
                var error = host.StandardError.ReadToEndAsync();
                host.StandardInput.Write(string.Join("\n", new[] { "tap DisagreeButton", "wait 500" }.Concat(commands).Concat(new[] { "quit" })) + "\n");
                host.StandardInput.Close();
                var output = host.StandardOutput.ReadToEndAsync();
                Assert.True(host.WaitForExit(60000), "the start program did not end");
                return output.Result + error.Result;
            }
        }

        private static string Link(string link)
        {
            return "nav /Protocol?uriFragment=" + Uri.EscapeDataString(link);
        }

        private const string Gate = "places://v2.0/show/details/?latlon=52.516275,13.377704&title=Quadriga";

        [Fact]
        public void SettingsOpenFromTheMapsMenuByItsText()
        {
            var shown = Run("tap Menu item settings", "wait 1000", "show");

            Assert.DoesNotContain("error", shown);
            Assert.Contains("page: CydeNo.UIProcess.Settings", shown);
        }

        [Fact]
        public void SearchResultRowOpensItsPlace()
        {
            var shown = Run(Link("explore-maps://v2.0/search/places/?term=cafe&latlon=52.52,13.40"), "wait 1500", "tap Alexanderplatz Cafe", "wait 1500", "show");

            Assert.DoesNotContain("error", shown);
            Assert.Contains("page: CydeNo.UIProcess.PlaceDetails", shown);
            Assert.Contains("text: Alexanderplatz 7", shown);
        }

        [Fact]
        public void PlacePageShowsItsTitle()
        {
            var shown = Run(Link(Gate), "wait 1500", "show");

            Assert.Contains("page: CydeNo.UIProcess.PlaceDetails", shown);
            Assert.Contains("text: Quadriga", shown);
        }

        [Fact]
        public void PlaceIsSharedByEmailFromItsPage()
        {
            var shown = Run(Link(Gate), "wait 1500", "tap Menu item share", "wait 1000", "tap Share type email", "wait 1000");

            Assert.DoesNotContain("error", shown);
            Assert.Contains("task: EmailComposeTask Subject=Pariser Platz 1", shown);
        }

        [Fact]
        public void PlaceIsPinnedToStartFromItsPage()
        {
            var shown = Run(Link(Gate), "wait 1500", "tap Menu item pin to start", "wait 1000");

            Assert.DoesNotContain("error", shown);
            Assert.Contains("tile: pinned /PlaceDetails?", shown);
        }
    }
}

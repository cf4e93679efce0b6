using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Servers;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The maps app's jobs from the start program: started at a link on a first start, and signed in through the
    /// account replacement with its collections synced through the sync replacement (README's proxy settings).
    /// </summary>
    [Collection("IsolatedStorage")]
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

        [Fact]
        public void CollectionAddedSignedInSyncsAndComesBackAfterSignOutAndSignIn()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var proxy = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var folder = Path.Combine(Path.GetTempPath(), "maps-sweep-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var authority = Path.Combine(folder, "ca.pem");
            using (var pem = typeof(LoopbackProxy).Assembly.GetManifestResourceStream("Servers.ca.pem"))
            using (var file = File.Create(authority))
                pem.CopyTo(file);
            var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\" CydeNo.App")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            start.Environment["HTTPS_PROXY"] = proxy;
            start.Environment["HTTP_PROXY"] = proxy;
            start.Environment["SSL_CERT_FILE"] = authority;
            start.Environment["PHONE_ISOLATED_STORAGE"] = Path.Combine(folder, "IsolatedStorage");
            start.Environment["PHONE_POSITION"] = "52.52,13.40";
            var commands = new[]
            {
                "tap DisagreeButton", "wait 1500", "tap Menu item signin", "wait 1000", "tap CreateAccountButton", "tap SignUpUsingEmailButton",
                "type FirstNameTextBox Mia", "type LastNameTextBox Roe", "type EmailTextBox mia@mail.example", "type PasswordTextBox Secret-456",
                "tap NextButton", "wait 5000", "tap StartNowButton", "wait 2500",
                "nav /Protocol?uriFragment=" + Uri.EscapeDataString("places://v2.0/show/details/?latlon=52.516275,13.377704&title=Gate"), "wait 1500",
                "tap Menu item addfav", "wait 1500", "tap Menu item done", "wait 2500", "tap Menu item add", "wait 1500",
                "type EditBox Berlin trip", "tap Menu item save", "wait 2500", "tap Berlin trip", "tap Menu item save", "wait 1500", "show", "back", "wait 1000",
                "tap Menu button collections", "wait 2000", "tap SyncItem", "wait 6000", "back", "wait 2000",
                "tap Menu item signout", "wait 4000", "tap Menu button collections", "wait 3000", "show", "back", "wait 1000",
                "tap Menu item signin", "wait 1000", "type EmailPhoneTextBox mia@mail.example", "type HintPasswordBox Secret-456",
                "tap SignInButton", "wait 8000", "tap Menu button collections", "wait 5000", "show", "quit"
            };
            using (var host = Process.Start(start))
            {
                host.StandardInput.Write(string.Join("\n", commands) + "\n");
                host.StandardInput.Close();
                var output = host.StandardOutput.ReadToEndAsync();
                Assert.True(host.WaitForExit(120000), "the start program did not end");
                var shows = output.Result.Split("page: ").Where(s => s.StartsWith("CydeNo.UIProcess")).ToArray();

                Assert.True(shows.Length >= 3, output.Result);
                // The place is a favourite, the collection is gone once signed out and pulled back once signed in again.
                Assert.Contains("text: Menu item remfav", shows[shows.Length - 3]);
                Assert.DoesNotContain("text: Berlin trip", shows[shows.Length - 2]);
                Assert.Contains("text: Berlin trip", shows[shows.Length - 1]);
            }
        }
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The jobs that talk to a server, run in the start program as the README starts it: with HTTPS_PROXY and
    /// HTTP_PROXY at a loopback port (the start program serves the replacement servers there) and the proxy's CA
    /// in SSL_CERT_FILE. Each run is a process of its own, so the TLS trust is the one the settings give.
    /// </summary>
    public class ServersTests
    {
        internal static readonly string[] SkipFirstUse =
        {
            "until DisagreeButton 30000", "tap DisagreeButton", "until skip 30000", "tap LeftButton", "until download maps 30000", "tap LeftButton",
            // The map page clears the back stack and opens its drawer just after it shows: nothing shows that they are done.
            "until NavigationPage 30000", "wait 500"
        };
        internal static readonly string[] SignUp =
        {
            "until CreateAccountButton 30000", "tap CreateAccountButton", "until SignUpUsingEmailButton 30000", "tap SignUpUsingEmailButton",
            "until FirstNameTextBox 30000", "type FirstNameTextBox Ann", "type LastNameTextBox Lee",
            "type EmailTextBox ann@mail.example", "type PasswordTextBox Secret-123", "tap NextButton", "until StartNowButton 30000"
        };

        /// <summary>The second app's first start, signed up from its menu with the account of SignUp.</summary>
        internal static readonly string[] MapsSignedUp = Concat(
            new[] { "until DisagreeButton 30000", "tap DisagreeButton", "until Menu item signin", "tap Menu item signin", "until CreateAccountButton" },
            SignUp, new[] { "tap StartNowButton", "until Menu item signout", "wait 1000" });

        [Fact]
        public void SignInRefusesAWrongPasswordAndSignsInTheNewAccount()
        {
            var output = Run(null, Concat(SignUp, new[]
            {
                // Signed out on the map page, the account just made signs in with its own password only.
                "tap StartNowButton", "until skip 30000", "tap LeftButton", "until download maps 30000", "tap LeftButton", "until Account 2 30000", "tap SignInTile",
                "until Dribe account 1 30000", "tap SignInTile", "until EmailPhoneTextBox 30000", "type EmailPhoneTextBox ann@mail.example", "type HintPasswordBox wrong-one",
                "tap SignInButton", "until InvalidCredentials 30000", "show",
                "type HintPasswordBox Secret-123", "tap SignInButton", "until NavigationPage 30000", "show"
            }));

            var shows = Regex.Split(output, "(?=page: )");
            Assert.Contains("page: HERE.Account.Phone.Pages.HereSignInPage", shows[1]);
            Assert.Contains("text: InvalidCredentials", shows[1]);
            Assert.Contains("page: Drive.Pages.NavigationPage", shows[2]);
        }

        [Fact]
        public void DrawerSignsInThenOut()
        {
            var output = Run(null, Concat(SkipFirstUse, new[] { "tap SignInTile" }, SignUp, new[]
            {
                "tap StartNowButton", "until Account 2 30000",
                // Signed in, the tile signs out and the map page stays; signed out, it opens the sign-in page.
                "tap SignInTile", "until Dribe account 1 30000", "show", "tap SignInTile", "until HereSignInPage 30000", "show"
            }));

            var shows = Regex.Split(output, "(?=page: )");
            Assert.Contains("page: Drive.Pages.NavigationPage", shows[1]);
            Assert.Contains("page: HERE.Account.Phone.Pages.HereSignInPage", shows[2]);
        }

        [Fact]
        public void SecondAppSignsInFromItsMenu()
        {
            var start = Run("CydeNo.App", new[] { "until DisagreeButton 30000", "tap DisagreeButton", "until Menu item signin 30000", "show" });
            var signIn = Regex.Match(start, "text: (.*sign ?in.*)", RegexOptions.IgnoreCase).Groups[1].Value.Trim();

            var output = Run("CydeNo.App", Concat(new[] { "until DisagreeButton 30000", "tap DisagreeButton", "until " + signIn + " 30000", "tap " + signIn, "until HereSignInPage 30000", "show" }, SignUp,
                new[] { "tap StartNowButton", "until Menu item signout 30000", "show" }));

            var shows = Regex.Split(output, "(?=page: )");
            Assert.Contains("page: HERE.Account.Phone.Pages.HereSignInPage", shows[1]);
            Assert.Contains("page: CydeNo.UIProcess.Main", shows[2]);
            Assert.DoesNotContain("text: " + signIn + "\n", shows[2].Replace("\r", ""));
        }

        [Fact]
        public void OnlineSearchFindsAPlaceByNameAndNoneForANameWithoutMatch()
        {
            var output = Run(null, Concat(SkipFirstUse, new[]
            {
                "tap SearchTile", "until SearchField 30000", "type SearchField quokka lane", "key SearchField Enter", "until No search results online err 30000", "show",
                "type SearchField brandenburg gate", "key SearchField Enter", "until Pariser Platz 1, 10117 Berlin 30000", "show"
            }));

            var shows = Regex.Split(output, "(?=page: )");
            Assert.Contains("page: Drive.Pages.SearchPage", shows[1]);
            Assert.DoesNotContain("Berlin,", shows[1]);
            Assert.Contains("page: Drive.Pages.RoutePlannerPage", shows[2]);
            Assert.Contains("text: Pariser Platz 1, 10117 Berlin", shows[2]);
        }

        [Fact]
        public void FacebookReturnSignsUpWithTheSocialAccount()
        {
            var launch = "/Protocol?encodedLaunchUri=" + Uri.EscapeDataString("msft-app://authorize?access_token=eve&state=SignUp");

            var output = Run(null, Concat(SkipFirstUse, new[] { "nav " + launch, "until eve@social.example 30000", "show" }));

            Assert.Contains("page: HERE.Account.Phone.Pages.HereAlmostDonePage", output);
            Assert.Contains("text: eve@social.example", output);
        }

        internal static string[] Concat(params string[][] parts)
        {
            return parts.SelectMany(p => p).ToArray();
        }

        /// <summary>
        /// Runs the start program as the README starts it (proxy settings on a free port, position in Berlin), with
        /// the app class, launch address and SIM given and the commands on its input; answers what it printed. A folder
        /// given keeps the isolated storage of an earlier run there, as the phone keeps it from one start to the next; a
        /// servers folder given keeps the replacement servers' state there (SERVERS_STATE), as a real server keeps it.
        /// Unreachable servers: the proxy settings name localhost, where the start program starts no proxy, so every
        /// request to a server fails as on a phone that cannot reach them.
        /// </summary>
        internal static string Run(string app, string[] commands, string launchAddress = null, string folder = null, string sim = null, string servers = null, bool unreachable = false)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var proxy = "http://" + (unreachable ? "localhost" : "127.0.0.1") + ":" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            folder = folder ?? Path.Combine(Path.GetTempPath(), "servers-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var authority = Path.Combine(folder, "ca.pem");
            using (var pem = typeof(Servers.LoopbackProxy).Assembly.GetManifestResourceStream("Servers.ca.pem"))
            using (var file = File.Create(authority))
                pem.CopyTo(file);

            // In a session of its own, as each app on the phone has its own named mutexes (the settings' mutex), not shared with the other runs.
            var start = new ProcessStartInfo("setsid") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            start.ArgumentList.Add("-w");
            start.ArgumentList.Add("dotnet");
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
            if (app != null)
                start.ArgumentList.Add(app);
            if (launchAddress != null)
                start.ArgumentList.Add(launchAddress);
            start.Environment["HTTPS_PROXY"] = proxy;
            start.Environment["HTTP_PROXY"] = proxy;
            start.Environment["NO_PROXY"] = "127.0.0.1,localhost";
            start.Environment["SSL_CERT_FILE"] = authority;
            start.Environment["PHONE_ISOLATED_STORAGE"] = Path.Combine(folder, "IsolatedStorage");
            start.Environment["PHONE_POSITION"] = "52.52,13.40";
            start.Environment.Remove("EVVOLOR_SERVICE_HOST");
            start.Environment["SERVERS_STATE"] = servers;
            if (sim != null)
                start.Environment["PHONE_SIM"] = sim;
            using (var host = Process.Start(start))
            {
                var error = host.StandardError.ReadToEndAsync();
                host.StandardInput.WriteLine(string.Join("\n", commands) + "\nquit");
                host.StandardInput.Close();
                var output = host.StandardOutput.ReadToEndAsync();
                if (!host.WaitForExit(240000))
                    host.Kill(true);
                // Another process may take the free port found above before the start program's proxy listens on it.
                var printed = output.Result + error.Result;
                return printed.Contains("SocketException (98): Address already in use") ? Run(app, commands, launchAddress, folder, sim, servers, unreachable) : printed;
            }
        }
    }
}

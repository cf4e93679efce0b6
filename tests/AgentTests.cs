using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Drive.Common.Assets.i18n;
using Drive.Common.Utils;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using Nokia.CALTATO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The background agent run as the phone runs it, against a commute the engine keeps and a pinned commute tile.
    /// </summary>
    [Collection("IsolatedStorage")]
    public class AgentTests : IDisposable
    {
        private readonly string store = Path.Combine(Path.GetTempPath(), "agent-" + Guid.NewGuid().ToString("N"));
        private readonly ShellTile tile;

        public AgentTests()
        {
            Environment.SetEnvironmentVariable("PHONE_ISOLATED_STORAGE", store);
            Environment.SetEnvironmentVariable("PHONE_POSITION", "52.516275,13.377704");

            // A commute from the position to a place 3 km away, kept where the program keeps its commute data.
            var engine = new MyRoute();
            // The folder the agent opens: ...\<application id>\Local\MyRoute\.
            engine.Initialize(@"C:\Data\Users\DefApps\AppData\App\Local\MyRoute\");
            IMyPlace home, work;
            engine.CreatePlace(new GeoCoordinates(52.516275, 13.377704), "Home", null, out home);
            engine.CreatePlace(new GeoCoordinates(52.521918, 13.413215), "Work", null, out work);
            var created = new TaskCompletionSource<ICommuteCreatedArgs>();
            engine.CommuteCreated += (s, e) => created.TrySetResult(e);
            engine.CreateCommute(home, work, 8 * 3600);
            Assert.NotNull(created.Task.Result.Commute);

            ShellTile.Create(new Uri("/_default?view=myroute", UriKind.Relative), MyRouteTileHelper.EmptyTileData, true);
            tile = MyRouteTileHelper.FindCommuteTile();
        }

        public void Dispose()
        {
            tile.Delete();
            Environment.SetEnvironmentVariable("PHONE_POSITION", null);
            Directory.Delete(store, true);
        }

        /// <summary>
        /// The phone's part: makes the agent the manifest names (by type name, as the phone loads it), invokes it on
        /// the UI thread and waits for NotifyComplete.
        /// </summary>
        private static void RunAgent(bool myRouteUserEnabled)
        {
            IsolatedStorageSettings.ApplicationSettings["myRouteUserEnabled"] = myRouteUserEnabled;
            IsolatedStorageSettings.ApplicationSettings.Save();
            var ui = UiThread.Default;
            ui.Invoke(() => { if (Application.Current == null) new Application(); });

            var agent = (ScheduledTaskAgent)Activator.CreateInstance(Type.GetType("Drive.BackgroundAgent.ScheduledAgent, Drive.BackgroundAgent", true));
            ui.Invoke(() => agent.Invoke(new PeriodicTask("MyRouteAgent")));
            SpinWait.SpinUntil(() => agent.IsCompleted, TimeSpan.FromSeconds(30));
            Assert.True(agent.IsCompleted);
            ui.WaitIdle();
        }

        [Fact]
        public void AgentShowsTheSuggestedCommuteOnThePinnedTile()
        {
            RunAgent(true);

            var data = (FlipTileData)tile.Data;
            Assert.Equal(StringResources.WP_Drive_MyCommute_to + " Work", data.BackContent);
            Assert.NotEqual(StringResources.WP_Drive_MyCommute_PinToStart, data.Title);
            Assert.Equal(1, IsolatedStorageSettings.ApplicationSettings["BackgroundAgentSuccessCount"]);
        }

        [Fact]
        public void AgentShowsNoCommuteWhenTheUserSwitchedTheFeatureOff()
        {
            RunAgent(false);

            var data = (FlipTileData)tile.Data;
            Assert.Equal(StringResources.WP_Drive_MyCommute_LiveTile_deactivated, data.Title);
            Assert.DoesNotContain("Work", data.BackContent);
        }
    }
}

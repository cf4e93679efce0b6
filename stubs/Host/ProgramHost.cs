// The start program's logic: does the phone's part for one program (launch, first navigation from the app manifest, typed commands).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Tasks;

namespace Host
{
    /// <summary>
    /// Loads the program's app class on the phone stand-in's UI thread, raises launching, navigates to the
    /// manifest's start page, then runs the typed commands; each call answers with the text it prints.
    /// </summary>
    public sealed class ProgramHost
    {
        public const string DefaultApp = "Drive.App";
        /// <summary>The phone's OS version the programs check (8.1).</summary>
        static readonly Version PhoneOsVersion = new Version(8, 10, 14219, 0);

        readonly string appClass;
        readonly UiThread ui = UiThread.Default;
        readonly StringBuilder output = new StringBuilder();
        /// <summary>What the phone was asked to open or pin so far (the host prints what is new after each command).</summary>
        int tasksSeen, launchesSeen;
        Dictionary<ShellTile, ShellTileData> tilesSeen;

        public ProgramHost(string appClass = DefaultApp)
        {
            this.appClass = appClass;
            MessageBox.Shown += (text, caption) => output.AppendLine("message: " + (string.IsNullOrEmpty(caption) ? text : caption + ": " + text));
            lock (ShownTasks.Shown) tasksSeen = ShownTasks.Shown.Count;
            lock (Windows.System.Launcher.Launched) launchesSeen = Windows.System.Launcher.Launched.Count;
            tilesSeen = ShellTile.ActiveTiles.ToDictionary(t => t, t => t.Data);
        }

        public Application App { get; private set; }
        public bool IsClosed { get; private set; }

        /// <summary>The app's root frame (its RootFrame, or the root visual once it is set).</summary>
        public Frame Frame => App?.RootVisual as Frame ?? App?.GetType().GetProperty("RootFrame")?.GetValue(App) as Frame;

        public Page CurrentPage => ui.Invoke(() => Frame?.Content as Page);

        /// <summary>
        /// Starts the program as the phone launches it: from its tile, or at a launch address, a page URI as a pinned tile
        /// holds ("/Pages/...?...") or a link of the program's protocols (the phone hands it on as /Protocol?encodedLaunchUri=).
        /// </summary>
        public string Start(string launchAddress = null)
        {
            PrepareDevice();
            var type = FindType(appClass);
            if (type == null)
            {
                IsClosed = true;
                return "error: no app class " + appClass + Environment.NewLine;
            }
            return Settle(() =>
            {
                App = (Application)Activator.CreateInstance(type);
                System.Windows.PhoneHost.Launch();
                if (!App.IsTerminated) Frame.Navigate(new Uri(LaunchPage(launchAddress) ?? "/" + StartPage(type.Assembly), UriKind.Relative));
            });
        }

        /// <summary>Runs one typed command: nav, tap, hold, touch, type, key, back, deactivate, background, activate, close, wait, until, show, agent.</summary>
        public string Execute(string line)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 2);
            string arg = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0])
            {
                case "": return "";
                case "nav": return Settle(() => Frame.Navigate(new Uri(arg, arg.StartsWith("/") || !arg.Contains(":") ? UriKind.Relative : UriKind.Absolute)));
                case "tap": return Settle(() => Tap(arg));
                case "hold": return Hold(arg);
                case "touch":
                    var touch = arg.Split(' ');
                    return Settle(() => Touch.Report(Find(touch[0]) ?? throw new ArgumentException("Nothing named " + touch[0]),
                        touch.Skip(2).Select(p => (ParsePoint(p), (TouchAction)Enum.Parse(typeof(TouchAction), touch[1]))).ToArray()));
                case "type":
                    var words = arg.Split(new[] { ' ' }, 2);
                    return Settle(() => System.Windows.PhoneHost.Type(Find(words[0]) as Control ?? throw new ArgumentException("No text box " + words[0]), words.Length > 1 ? words[1] : ""));
                case "key":
                    var keys = arg.Split(' ');
                    return Settle(() => System.Windows.PhoneHost.Key(Find(keys[0]) ?? throw new ArgumentException("Nothing named " + keys[0]), (Key)Enum.Parse(typeof(Key), keys[1])));
                case "back": return Settle(() => { if (!System.Windows.PhoneHost.PressBack()) Close(); });
                case "deactivate": return Settle(System.Windows.PhoneHost.Deactivate);
                case "background": return Settle(System.Windows.PhoneHost.RunInBackground);
                case "activate": return Settle(() => System.Windows.PhoneHost.Activate(arg != "tombstoned"));
                case "close": return Settle(Close);
                case "wait":
                    ui.Wait(TimeSpan.FromMilliseconds(int.Parse(arg)));
                    return Settle(() => { });
                case "until": return Until(arg);
                case "show": return ui.Invoke(Show);
                case "agent":
                    ScheduledTaskAgent agent = null;
                    var started = Settle(() => agent = StartAgent());
                    for (int i = 0; i < 250 && agent != null && !agent.IsCompleted; i++) ui.Wait(TimeSpan.FromMilliseconds(100));
                    return started + (agent == null ? "" : agent.IsCompleted ? "agent completed" : "agent still running") + Environment.NewLine;
                default: return "unknown command: " + parts[0] + Environment.NewLine;
            }
        }

        /// <summary>
        /// What the phone is to the program: a phone OS version, the isolated storage folder (made absolute, so it stays
        /// put), and the install folder as the current directory (the program opens its files by relative paths).
        /// </summary>
        static void PrepareDevice()
        {
            typeof(Environment).GetField("s_osVersion", BindingFlags.NonPublic | BindingFlags.Static)
                ?.SetValue(null, new OperatingSystem(PlatformID.WinCE, PhoneOsVersion));
            var storage = Environment.GetEnvironmentVariable("PHONE_ISOLATED_STORAGE");
            Environment.SetEnvironmentVariable("PHONE_ISOLATED_STORAGE", Path.GetFullPath(string.IsNullOrEmpty(storage) ? "IsolatedStorage" : storage));
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        }

        static Type FindType(string name)
        {
            int dot = name.LastIndexOf('.');
            if (dot > 0)
                try { Assembly.Load(new AssemblyName(name.Substring(0, dot))); } catch (FileNotFoundException) { }
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name, false)).FirstOrDefault(t => t != null);
        }

        /// <summary>A point written "x,y" (view pixels over the element).</summary>
        static Point ParsePoint(string xy)
        {
            var parts = xy.Split(',');
            return new Point(double.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture), double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The page the launch address opens (null without one): a page URI as it is; a link through the phone's protocol page
        /// (/Protocol?encodedLaunchUri=link, or the form given, e.g. /Protocol?uriFragment=link), the link escaped.
        /// </summary>
        static string LaunchPage(string launchAddress)
        {
            if (string.IsNullOrEmpty(launchAddress)) return null;
            var page = launchAddress.StartsWith("/") ? launchAddress : "/Protocol?encodedLaunchUri=" + launchAddress;
            int link = page.IndexOf('=') + 1;
            return page.StartsWith("/Protocol?") && link > 0 ? page.Substring(0, link) + Uri.EscapeDataString(Uri.UnescapeDataString(page.Substring(link))) : page;
        }

        /// <summary>The default task's page in the app manifest (WMAppManifest.xml in the install folder).</summary>
        static string StartPage(Assembly program)
        {
            return Manifest(program).Descendants().First(e => e.Name.LocalName == "DefaultTask").Attribute("NavigationPage").Value;
        }

        static XDocument Manifest(Assembly program)
        {
            var own = Path.Combine(program.GetName().Name, "WMAppManifest.xml");
            return XDocument.Load(File.Exists(own) ? own : "WMAppManifest.xml");
        }

        /// <summary>
        /// What the phone does when a periodic task the program registered is due: makes the agent the manifest names
        /// and invokes it with that task. The command then waits up to 25 s for the agent to complete.
        /// </summary>
        ScheduledTaskAgent StartAgent()
        {
            var entry = Manifest(App.GetType().Assembly).Descendants().First(e => e.Name.LocalName == "BackgroundServiceAgent");
            var name = entry.Attribute("Name").Value;
            var task = ScheduledActionService.Find(name) as ScheduledTask;
            if (task == null)
            {
                output.AppendLine("agent: the program registered no periodic task " + name);
                return null;
            }
            var agent = (ScheduledTaskAgent)Activator.CreateInstance(Type.GetType(entry.Attribute("Type").Value + ", " + entry.Attribute("Source").Value, true));
            agent.Invoke(task);
            return agent;
        }

        void Close()
        {
            System.Windows.PhoneHost.Close();
            IsClosed = true;
        }

        /// <summary>Runs the action on the UI thread, lets the program settle, and answers what it printed.</summary>
        string Settle(Action action)
        {
            try
            {
                ui.Invoke(action);
                ui.WaitIdle();
            }
            catch (Exception e)
            {
                output.AppendLine("error: " + (e is AggregateException a ? a.InnerException : e));
            }
            ui.Invoke(ReportPhone);
            if (App != null && App.IsTerminated) IsClosed = true;
            if (IsClosed) output.AppendLine("closed");
            var text = output.ToString();
            output.Clear();
            return text;
        }

        /// <summary>
        /// A long press ("hold name-or-text [ms]", 1000 ms unless given): pressed, the Hold gesture after a second (or at
        /// the end when shorter), released at the end; the program runs meanwhile.
        /// </summary>
        string Hold(string arg)
        {
            var words = arg.Split(' ');
            int time = words.Length > 1 && int.TryParse(words[words.Length - 1], out var ms) ? ms : 1000;
            var name = time.ToString() == words[words.Length - 1] && words.Length > 1 ? string.Join(" ", words.Take(words.Length - 1)) : arg;
            UIElement element = null;
            var text = Settle(() => System.Windows.PhoneHost.Press(element = FindOrText(name) ?? throw new ArgumentException("Nothing to hold: " + name)));
            if (element == null) return text;
            ui.Wait(TimeSpan.FromMilliseconds(Math.Min(time, 1000)));
            text += Settle(() => System.Windows.PhoneHost.Hold(element));
            ui.Wait(TimeSpan.FromMilliseconds(Math.Max(0, time - 1000)));
            return text + Settle(() => System.Windows.PhoneHost.Release(element));
        }

        /// <summary>
        /// Waits ("until name-or-text [ms]", 30000 ms unless given) while the program runs, until the page of that class
        /// name, an element of that name or text, or an app-bar item of that text shows; says so when none does in time.
        /// </summary>
        string Until(string arg)
        {
            var words = arg.Split(' ');
            int time = words.Length > 1 && int.TryParse(words[words.Length - 1], out var ms) ? ms : 30000;
            var name = time.ToString() == words[words.Length - 1] && words.Length > 1 ? string.Join(" ", words.Take(words.Length - 1)) : arg;
            var text = "";
            for (int waited = 0; ; waited += 100)
            {
                text += Settle(() => { });
                if (IsClosed || ui.Invoke(() => Frame?.Content?.GetType().Name == name || FindOrText(name) != null || AppBarItems().Any(i => i.Text == name))) return text;
                if (waited >= time) return text + "until: " + name + " not shown after " + time + " ms" + Environment.NewLine;
                ui.Wait(TimeSpan.FromMilliseconds(100));
            }
        }

        /// <summary>Prints what the program newly asked the phone to do: tasks (launchers, choosers, compose and map tasks), URIs to launch, tiles.</summary>
        void ReportPhone()
        {
            lock (ShownTasks.Shown)
            {
                foreach (var task in ShownTasks.Shown.Skip(tasksSeen)) output.AppendLine("task: " + Describe(task));
                tasksSeen = ShownTasks.Shown.Count;
            }
            lock (Windows.System.Launcher.Launched)
            {
                foreach (var uri in Windows.System.Launcher.Launched.Skip(launchesSeen)) output.AppendLine("launch: " + uri);
                launchesSeen = Windows.System.Launcher.Launched.Count;
            }
            var tiles = ShellTile.ActiveTiles.ToDictionary(t => t, t => t.Data);
            foreach (var tile in tiles.Where(t => !tilesSeen.ContainsKey(t.Key) || tilesSeen[t.Key] != t.Value))
                output.AppendLine("tile: " + (tilesSeen.ContainsKey(tile.Key) ? "updated " : "pinned ") + tile.Key.NavigationUri + " " + Describe(tile.Value));
            foreach (var tile in tilesSeen.Keys.Where(t => !tiles.ContainsKey(t)))
                output.AppendLine("tile: removed " + tile.NavigationUri);
            tilesSeen = tiles;
        }

        /// <summary>The object's type and its set properties of plain values (texts, numbers, URIs).</summary>
        static string Describe(object o)
        {
            if (o == null) return "";
            var values = o.GetType().GetProperties()
                .Where(p => p.GetIndexParameters().Length == 0 && (p.PropertyType == typeof(string) || p.PropertyType == typeof(Uri) || p.PropertyType.IsPrimitive || p.PropertyType.IsEnum || Nullable.GetUnderlyingType(p.PropertyType)?.IsPrimitive == true))
                .Select(p => (p.Name, Value: p.GetValue(o)))
                .Where(p => p.Value != null && !(p.Value is string s && s.Length == 0));
            return o.GetType().Name + string.Concat(values.Select(p => " " + p.Name + "=" + p.Value));
        }

        void Tap(string nameOrText)
        {
            var element = FindOrText(nameOrText);
            var declared = AppBarItems().FirstOrDefault(i => i == DeclaredItem(element));
            if (element != null && declared == null) { System.Windows.PhoneHost.Tap(element); return; }
            var item = declared ?? AppBarItems().FirstOrDefault(i => i.Text == nameOrText) ?? throw new ArgumentException("Nothing to tap: " + nameOrText);
            System.Windows.PhoneHost.Tap(item);
        }

        /// <summary>The app-bar item an element of the page declares by its x:Name (a bindable bar's item holds it as its Element), or null.</summary>
        static object DeclaredItem(UIElement u) => u?.GetType().GetProperty("Element")?.GetValue(u) as ApplicationBarMenuItem;

        /// <summary>A visible element by its name, or else by its text.</summary>
        UIElement FindOrText(string nameOrText) => Find(nameOrText) ?? Shown().FirstOrDefault(u => Text(u) == nameOrText);

        /// <summary>A visible element by its name: of a context menu open on the page, of the page, or else of the frame around it.</summary>
        UIElement Find(string name) => Shown().FirstOrDefault(u => (u as FrameworkElement)?.Name == name);

        /// <summary>What the phone shows: the context menus open on the page (above it), the page, the frame around it.</summary>
        IEnumerable<UIElement> Shown()
        {
            var page = Frame?.Content as UIElement;
            return OpenMenus(page).Concat(Visible(page)).Concat(Visible(Frame));
        }

        /// <summary>The elements of the context menus open on the page's elements.</summary>
        static IEnumerable<UIElement> OpenMenus(UIElement page) =>
            Visible(page).Select(ContextMenuService.GetContextMenu).Where(m => m != null && m.IsOpen).SelectMany(m => Visible(m)).ToList();

        IEnumerable<ApplicationBarMenuItem> AppBarItems()
        {
            var bar = (Frame?.Content as PhoneApplicationPage)?.ApplicationBar;
            if (bar == null || !bar.IsVisible) return Enumerable.Empty<ApplicationBarMenuItem>();
            return bar.Buttons.OfType<ApplicationBarMenuItem>().Concat(bar.MenuItems.OfType<ApplicationBarMenuItem>());
        }

        /// <summary>The page's class, its visible texts (then those of the frame around it) and its named elements.</summary>
        string Show()
        {
            var page = Frame?.Content as UIElement;
            var s = new StringBuilder();
            s.AppendLine("page: " + (page == null ? "(none)" : page.GetType().FullName));
            foreach (var u in Visible(page).Concat(OpenMenus(page)))
            {
                var text = Text(u);
                if (!string.IsNullOrWhiteSpace(text)) s.AppendLine("text: " + text);
            }
            foreach (var item in AppBarItems()) s.AppendLine("text: " + item.Text);
            foreach (var text in Visible(Frame).Except(Visible(page)).Select(Text).Where(t => !string.IsNullOrWhiteSpace(t)))
                s.AppendLine("text: " + text + " (frame)");
            foreach (var u in Visible(page).OfType<FrameworkElement>().Where(f => !string.IsNullOrEmpty(f.Name)))
                s.AppendLine("named: " + u.Name + " (" + u.GetType().Name + ")");
            foreach (var u in Visible(Frame).Except(Visible(page)).OfType<FrameworkElement>().Where(f => !string.IsNullOrEmpty(f.Name)))
                s.AppendLine("named: " + u.Name + " (" + u.GetType().Name + ", frame)");
            return s.ToString();
        }

        /// <summary>The element's own text; a content control's text content only where no template shows it.</summary>
        static string Text(UIElement u) =>
            u is TextBlock t ? t.Text : u is TextBox b ? b.Text : u is ContentControl c && c.Template == null && (c.Content is string || c.Content is ValueType) ? c.Content.ToString()
            : u is HeaderedItemsControl h ? h.Header as string : null;

        /// <summary>The element and its descendants that are shown (collapsed subtrees left out).</summary>
        static IEnumerable<UIElement> Visible(UIElement root)
        {
            if (root == null || root.Visibility != Visibility.Visible) yield break;
            yield return root;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
                foreach (var u in Visible(VisualTreeHelper.GetChild(root, i) as UIElement))
                    yield return u;
        }
    }
}

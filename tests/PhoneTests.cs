using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Xunit;

namespace Tests
{
    /// <summary>The phone stand-in: XAML loading with names, bindings and handlers; navigation between pages.</summary>
    public class PhoneTests
    {
        const string Ns = "xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\" ";

        /// <summary>Writes a view's XAML where the program's content files are read from.</summary>
        static void WriteXaml(string path, string xaml)
        {
            var file = Path.Combine(AppContext.BaseDirectory, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, xaml);
        }

        [Fact]
        public void XamlViewBuildsTreeBindsTwoWayAndRunsItsClickHandler()
        {
            WriteXaml("PhoneTests/SignInView.xaml", "<UserControl " + Ns + "xmlns:sys=\"clr-namespace:System;assembly=mscorlib\" xmlns:toolkit=\"clr-namespace:Drive.Controls.Toolkit;assembly=Drive\">" +
                "<UserControl.Resources><sys:Int32 x:Key=\"Count\">12</sys:Int32><Thickness x:Key=\"Pad\">4,0</Thickness><Storyboard x:Name=\"FadeOut\"><DoubleAnimation Storyboard.TargetName=\"LayoutRoot\" Storyboard.TargetProperty=\"(UIElement.Opacity)\" To=\"0\" Duration=\"0:0:0.05\"/></Storyboard></UserControl.Resources>" +
                "<Grid x:Name=\"LayoutRoot\"><Grid.RowDefinitions><RowDefinition Height=\"Auto\"/><RowDefinition/></Grid.RowDefinitions>" +
                "<TextBox x:Name=\"EmailBox\" Text=\"{Binding Account.Email, Mode=TwoWay}\"/>" +
                "<TextBlock x:Name=\"Echo\" Grid.Row=\"1\" Text=\"{Binding Text, ElementName=EmailBox}\"/>" +
                "<Button x:Name=\"SignIn\" Grid.Row=\"1\" Content=\"Sign in\" Click=\"SignIn_Click\"><toolkit:ContextMenuService.ContextMenu><toolkit:ContextMenu/></toolkit:ContextMenuService.ContextMenu></Button></Grid></UserControl>");
            var ui = UiThread.Default;
            var vm = new SignInModel();
            var view = ui.Invoke(() => new SignInView { DataContext = vm });

            ui.Invoke(() =>
            {
                Assert.Same(view.EmailBox, view.FindName("EmailBox"));
                Assert.Equal(1, Grid.GetRow(view.SignIn));
                Assert.Equal(12, view.Resources["Count"]);
                Assert.Equal(new Thickness(4, 0, 4, 0), view.Resources["Pad"]);
                Assert.IsType<Drive.Controls.Toolkit.ContextMenu>(Drive.Controls.Toolkit.ContextMenuService.GetContextMenu(view.SignIn));
                PhoneHost.Type(view.EmailBox, "a@b.example");
                Assert.Equal("a@b.example", vm.Account.Email);
                vm.Account.Email = "c@d.example";
                Assert.Equal("c@d.example", view.EmailBox.Text);
                Assert.Equal("c@d.example", view.Echo.Text);
                PhoneHost.Tap(view.SignIn);
                Assert.Equal(1, view.Clicks);
                view.FadeOut.Completed += (s, e) => view.Faded = true;
                view.FadeOut.Begin();
            });
            ui.Wait(TimeSpan.FromMilliseconds(200));
            Assert.True(view.Faded);
            Assert.Equal(0, view.LayoutRoot.Opacity);
        }

        [Fact]
        public void NavigationRaisesPageEventsInOrderWithQueryAndGoesBack()
        {
            WriteXaml("PhoneTests/FirstPage.xaml", "<phone:PhoneApplicationPage x:Class=\"Tests.FirstTestPage\" " + Ns + "xmlns:phone=\"clr-namespace:Microsoft.Phone.Controls;assembly=Microsoft.Phone\"><Grid/></phone:PhoneApplicationPage>");
            WriteXaml("PhoneTests/SecondPage.xaml", "<phone:PhoneApplicationPage x:Class=\"Tests.SecondTestPage\" " + Ns + "xmlns:phone=\"clr-namespace:Microsoft.Phone.Controls;assembly=Microsoft.Phone\"><Grid/></phone:PhoneApplicationPage>");
            var ui = UiThread.Default;
            var log = new List<string>();
            var frame = ui.Invoke(() => new PhoneApplicationFrame());
            ui.Invoke(() => frame.Navigate(new Uri("/PhoneTests/FirstPage.xaml", UriKind.Relative)));
            ui.WaitIdle();
            var first = (TestPage)frame.Content;
            first.Log = log;
            ui.Invoke(() => first.NavigationService.Navigate(new Uri("/PhoneTests/SecondPage.xaml?id=7&name=a%20b", UriKind.Relative)));
            ui.WaitIdle();
            var second = (TestPage)frame.Content;

            Assert.IsType<SecondTestPage>(second);
            Assert.Equal("a b", second.NavigationContext.QueryString["name"]);
            Assert.Equal(new[] { "FirstTestPage NavigatingFrom New", "FirstTestPage NavigatedFrom New" }, log);
            Assert.Equal("SecondTestPage NavigatedTo New", second.Arrived);
            Assert.True(frame.CanGoBack);

            ui.Invoke(() => frame.GoBack());
            ui.WaitIdle();
            Assert.Same(first, frame.Content);
            Assert.Equal("FirstTestPage NavigatedTo Back", first.Arrived);
            Assert.False(frame.CanGoBack);
        }
    }

    public class SignInModel : INotifyPropertyChanged
    {
        public AccountModel Account { get; } = new AccountModel();
        public event PropertyChangedEventHandler PropertyChanged;
    }

    public class AccountModel : INotifyPropertyChanged
    {
        string email;
        public string Email { get => email; set { email = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Email))); } }
        public event PropertyChangedEventHandler PropertyChanged;
    }

    public class SignInView : UserControl
    {
        internal Grid LayoutRoot;
        internal TextBox EmailBox;
        internal TextBlock Echo;
        internal Button SignIn;
        internal Storyboard FadeOut;
        internal int Clicks;
        internal bool Faded;
        public SignInView() { Application.LoadComponent(this, new Uri("/Tests;component/PhoneTests/SignInView.xaml", UriKind.Relative)); }
        void SignIn_Click(object sender, RoutedEventArgs e) => Clicks++;
    }

    public abstract class TestPage : PhoneApplicationPage
    {
        internal List<string> Log = new List<string>();
        internal string Arrived;
        protected TestPage(string xaml) { Application.LoadComponent(this, new Uri("/Tests;component/PhoneTests/" + xaml, UriKind.Relative)); }
        protected override void OnNavigatedTo(NavigationEventArgs e) => Arrived = GetType().Name + " NavigatedTo " + e.NavigationMode;
        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e) => Log.Add(GetType().Name + " NavigatingFrom " + e.NavigationMode);
        protected override void OnNavigatedFrom(NavigationEventArgs e) => Log.Add(GetType().Name + " NavigatedFrom " + e.NavigationMode);
    }

    public class FirstTestPage : TestPage { public FirstTestPage() : base("FirstPage.xaml") { } }
    public class SecondTestPage : TestPage { public SecondTestPage() : base("SecondPage.xaml") { } }
}

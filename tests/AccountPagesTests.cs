using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using HERE.Account;
using HERE.Account.Implementation;
using HERE.Account.Phone;
using HERE.Analytics;
using HERE.Common;
using Microsoft.Phone.Controls;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Account and feedback pages created through the phone stand-in's navigation, on its UI thread.
    /// </summary>
    [Collection("AccountServer")]
    public class AccountPagesTests
    {
        private readonly UiThread _ui = UiThread.Default;

        [Fact]
        public void SignInPageSendsTypedCredentialsAndShowsTheError()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            var received = Task.Run(async () =>
            {
                var context = await listener.GetContextAsync();
                var body = JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
                context.Response.StatusCode = 401;
                using (var writer = new StreamWriter(context.Response.OutputStream))
                {
                    writer.Write(new JObject { ["errorCode"] = 401400, ["message"] = "invalid credentials" }.ToString());
                }
                return body;
            });
            Configuration.HOAServerProduction = "http://127.0.0.1:" + port;
            var config = new AccountConfiguration { ApplicationDisplayName = "Drive", ClientId = "client", ClientSecret = "secret", Environment = EnvironmentType.Production };
            Assert.True(AccountManager.Initialize(config, new Services(), _ui.Invoke(() => SynchronizationContext.Current)).Wait(TimeSpan.FromSeconds(30)));

            var frame = _ui.Invoke(() => new PhoneApplicationFrame());
            _ui.Invoke(() => AccountManager.ShowSignIn(false, frame));
            _ui.WaitIdle();
            var page = (FrameworkElement)frame.Content;
            var signIn = (Button)page.FindName("SignInButton");
            _ui.Invoke(() =>
            {
                PhoneHost.Type((Control)page.FindName("EmailPhoneTextBox"), "ann@mail.example");
                PhoneHost.Type((Control)page.FindName("HintPasswordBox"), "wrong");
                PhoneHost.Tap(signIn);
            });

            Assert.True(received.Wait(TimeSpan.FromSeconds(30)));
            Assert.Equal("ann@mail.example", (string)received.Result["email"]);
            Assert.Equal("wrong", (string)received.Result["password"]);
            var error = (TextBlock)page.FindName("ErrorTextBlock");
            SpinWait.SpinUntil(() => _ui.Invoke(() => error.Text) != "None", TimeSpan.FromSeconds(30));
            Assert.Equal("InvalidCredentials", _ui.Invoke(() => error.Text));

            // With the e-mail address emptied the button's command refuses to sign in.
            _ui.Invoke(() => PhoneHost.Type((Control)page.FindName("EmailPhoneTextBox"), ""));
            Assert.False(_ui.Invoke(() => signIn.Command.CanExecute(null)));
            listener.Close();
        }

        [Fact]
        public void FeedbackPageKeepsTheTypedComment()
        {
            var uri = new Uri("/HERE.Analytics.Phone;component/Pages/HereFeedbackPage.xaml?appName=Drive&projectId=p1&release=1.0", UriKind.Relative);
            var frame = _ui.Invoke(() => new PhoneApplicationFrame());
            _ui.Invoke(() => frame.Navigate(uri));
            _ui.WaitIdle();
            _ui.Invoke(() => PhoneHost.Type((TextBox)((FrameworkElement)frame.Content).FindName("CommentsTextBox"), "Clear voice prompts"));
            _ui.Invoke(() => frame.Navigate(uri));
            _ui.WaitIdle();

            Assert.Equal("Clear voice prompts", _ui.Invoke(() => ((TextBox)((FrameworkElement)frame.Content).FindName("CommentsTextBox")).Text));
        }

        private class Services : IServiceFactory
        {
            public IAnalyticsService Analytics { get { return null; } }
            public IScbeService Scbe { get { return null; } }
        }
    }
}

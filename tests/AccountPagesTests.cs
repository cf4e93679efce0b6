using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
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
    }
}

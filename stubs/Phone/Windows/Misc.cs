// Stand-in for the phone platform: smaller pieces (design-mode flag, URL encoding, rich text box, viewport control, the XNA message box).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;

namespace System.ComponentModel
{
    public static class DesignerProperties
    {
        /// <summary>The program runs for real, never in a designer.</summary>
        public static bool IsInDesignTool => false;
    }
}

namespace System.Net
{
    public static class HttpUtility
    {
        public static string UrlEncode(string url) => WebUtility.UrlEncode(url);
        public static string UrlDecode(string url) => WebUtility.UrlDecode(url);
        public static string HtmlEncode(string html) => WebUtility.HtmlEncode(html);
        public static string HtmlDecode(string html) => WebUtility.HtmlDecode(html);
    }
}

namespace System.Windows.Documents
{
    public abstract class Block : TextElement { }
    public sealed class BlockCollection : Collection<Block> { }
}

namespace System.Windows.Controls
{
    [ContentProperty("Blocks")]
    public sealed class RichTextBox : Control
    {
        public BlockCollection Blocks { get; } = new BlockCollection();
        public bool IsReadOnly { get; set; }
        public TextWrapping TextWrapping { get; set; } = TextWrapping.Wrap;
        /// <summary>The text of its paragraphs.</summary>
        internal string PlainText => string.Join("\n", Blocks.OfType<Paragraph>().Select(p => string.Concat(p.Inlines.Select(i => i.PlainText))));
    }

    /// <summary>A scrolled view of its content: nothing scrolls it here, so the viewport is its size at the origin.</summary>
    [ContentProperty("Content")]
    public sealed class ViewportControl : ContentControl
    {
        public Rect Bounds { get; set; }
        public Rect Viewport => new Rect(0, 0, ActualWidth, ActualHeight);
    }
}

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon { None, Error, Warning, Alert }

    /// <summary>The XNA message box: answered like System.Windows.MessageBox (the host's answer; OK is button 0).</summary>
    public static class Guide
    {
        sealed class Result : IAsyncResult
        {
            public object AsyncState { get; set; }
            public WaitHandle AsyncWaitHandle { get; } = new ManualResetEvent(true);
            public bool CompletedSynchronously => false;
            public bool IsCompleted => true;
            public int? Button;
        }

        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            var count = buttons.Count();
            var answer = MessageBox.Show(text, title, count > 1 ? MessageBoxButton.OKCancel : MessageBoxButton.OK);
            var r = new Result { AsyncState = state, Button = answer == MessageBoxResult.OK ? 0 : count > 1 ? 1 : (int?)null };
            Deployment.Current.Dispatcher.BeginInvoke(() => callback?.Invoke(r));
            return r;
        }

        public static int? EndShowMessageBox(IAsyncResult result) => ((Result)result).Button;
        public static bool IsVisible => false;
    }
}

using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Microsoft.Phone.Controls;

namespace Drive.Controls
{
    /// <summary>
    /// A page's title above its scrolled content, with the scroll buttons bar that moves the content.
    /// </summary>
    [ContentProperty("Body")]
    public class ScrollableContainer : UserControl
    {
        private readonly TextBlock titleText = new TextBlock();
        private readonly ScrollViewer scrollViewer = new ScrollViewer();
        private readonly ContentPresenter body = new ContentPresenter();
        private readonly ScrollButtonsBar scrollButtons = new ScrollButtonsBar();

        public ScrollableContainer()
        {
            var layout = new Grid();
            layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            layout.RowDefinitions.Add(new RowDefinition());
            Grid.SetRow(scrollViewer, 1);
            Grid.SetRow(scrollButtons, 1);
            layout.Children.Add(titleText);
            layout.Children.Add(scrollViewer);
            layout.Children.Add(scrollButtons);
            Content = layout;
            scrollViewer.Content = body;
        }

        /// <summary>
        /// The scrolled content.
        /// </summary>
        public UIElement Body
        {
            get { return body.Content as UIElement; }
            set
            {
                // The scroll buttons measure the body's items, so they connect once it is there.
                body.Content = value;
                scrollButtons.ConnectTo(scrollViewer);
            }
        }

        public string Title
        {
            get { return titleText.Text; }
            set { titleText.Text = value; }
        }

        public FlowDirection TitleFlowDirection
        {
            get { return titleText.FlowDirection; }
            set { titleText.FlowDirection = value; }
        }

        /// <summary>
        /// The page's orientation; the scroll buttons are laid out for it.
        /// </summary>
        public PageOrientation Orientation
        {
            get { return scrollButtons.Orientation; }
            set { scrollButtons.Orientation = value; }
        }

        public void UpdateScrollButtons()
        {
            scrollButtons.UpdateOffsets();
        }

        public void ScrollToIndex(int index, bool useAnimation = true)
        {
            scrollButtons.ScrollToIndex(index, useAnimation);
        }

        public void SaveStateTo(IDictionary<string, object> state)
        {
            scrollButtons.SaveStateTo(state);
        }

        public void LoadStateFrom(IDictionary<string, object> state)
        {
            scrollButtons.LoadStateFrom(state);
        }
    }
}

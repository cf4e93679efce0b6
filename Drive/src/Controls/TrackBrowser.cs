using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Drive.Controls.Interfaces;
using Microsoft.Phone.Controls;

namespace Drive.Controls
{
    /// <summary>
    /// Holds the track items of the commute overview side by side; its presenter moves them.
    /// </summary>
    public class TrackBrowser : Grid, ITrackBrowser
    {
        public void AddElement(UIElement element, string name)
        {
            element.SetValue(FrameworkElement.NameProperty, name);
            Children.Add(element);
        }

        /// <summary>
        /// Each item takes the browser's width.
        /// </summary>
        public void ResizeItems()
        {
            foreach (var item in Children.OfType<ITrackBrowserItem>())
            {
                item.Width = ActualWidth;
            }
        }

        public void ReorientateItems(PageOrientation orientation)
        {
            foreach (var item in Children.OfType<ITrackBrowserItem>())
            {
                item.SetOrientation(orientation);
            }
            ResizeItems();
        }
    }
}

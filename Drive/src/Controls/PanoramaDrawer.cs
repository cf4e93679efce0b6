using System;
using System.Windows;
using System.Windows.Controls;

namespace Drive.Controls
{
    /// <summary>
    /// A drawer at the bottom of a page: closed it shows one row of its items (VisibleItemHeight), open it shows
    /// all of them. Its items are shown for the object given as ItemsSource.
    /// </summary>
    public class PanoramaDrawer : UserControl
    {
        private bool isOpen;

        public event EventHandler Opened;
        public event EventHandler Closed;

        public PanoramaDrawer()
        {
            Tap += (s, e) => IsOpen = !IsOpen;
        }

        public object ItemsSource
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        public double VisibleItemHeight { get; set; }

        /// <summary>
        /// The height the drawer takes on the page while closed.
        /// </summary>
        public double VisibleHeight
        {
            get { return VisibleItemHeight; }
        }

        public bool IsOpen
        {
            get { return isOpen; }
            set
            {
                if (isOpen == value)
                    return;
                isOpen = value;
                var handler = value ? Opened : Closed;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
        }
    }
}

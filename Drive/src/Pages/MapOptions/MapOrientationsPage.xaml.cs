using Drive.FrameworkExtensions;
using Drive.Pages.MapOptions.Interfaces;
using System;
using System.Windows;
using System.Windows.Interop;

namespace Drive.Pages.MapOptions
{
    /// <summary>
    /// A page that displays the available map orientation options
    /// </summary>
    public partial class MapOrientationsPage : ApplicationPage, IMapOrientationsPage
    {
        #region Life Cycle

        /// <summary>
        /// Constructor
        /// </summary>
        public MapOrientationsPage()
        {
            InitializeComponent();
        }

        #endregion


        #region MapOrientationPage implementation

        public event EventHandler<Drive.FrameworkExtensions.EventArgs<MapOrientation>> ItemClick;

        public void SetMapOrientation(MapOrientation orientation)
        {
            // Any value not matched below, including values outside the enum, checks the north-up
            // item.
            switch (orientation)
            {
                case MapOrientation.TrackUp3D:
                    TrackUp3DRadioItem.IsChecked = true;
                    break;
                case MapOrientation.TrackUp2D:
                    TrackUp2DRadioItem.IsChecked = true;
                    break;
                case MapOrientation.NorthUp2D:
                default:
                    NorthUp2DRadioItem.IsChecked = true;
                    break;
            }
        }

        #endregion


        #region Event Handlers

        /// <summary>
        /// Delegates the routed event for one of the item to the <see cref="ItemClick" /> event 
        /// supplying the appropriate event data
        /// </summary>
        /// <param name="sender">The event Sender</param>
        /// <param name="e">The original event arguments</param>
        private void OnItemClicked(object sender, RoutedEventArgs e)
        {
            // Without a subscriber the click is not reported.
            if (ItemClick != null)
            {
                MapOrientation orientation;
                // The sender is compared by reference with the named items. Any other sender maps
                // to NorthUp2D, so a new item needs a branch here and in SetMapOrientation.
                if (sender == TrackUp3DRadioItem)
                {
                    orientation = MapOrientation.TrackUp3D;
                }
                else if (sender == TrackUp2DRadioItem)
                {
                    orientation = MapOrientation.TrackUp2D;
                }
                else
                {
                    orientation = MapOrientation.NorthUp2D;
                }

                // The page, not the clicked item, is passed as sender.
                ItemClick(this, new Drive.FrameworkExtensions.EventArgs<MapOrientation>(orientation));
            }
        }

        #endregion
    }
}

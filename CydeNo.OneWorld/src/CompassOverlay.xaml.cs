using System;
using System.Windows;
using Microsoft.Devices.Sensors;
using Microsoft.Phone.Controls;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Displays information to the user on how to calibrate the compass sensor.
    /// </summary>
    public partial class CompassOverlay: Overlay
    {
        // Weapon against layout/alignment issues, this should rarely be needed, but it's fool-proof
        private static readonly Thickness PortraitContentHeaderMargin = new Thickness(0, 52, 0, 0);
        /// <summary>
        /// The header sits 52 from the top in portrait and 24 in landscape; HandleOrientation picks
        /// between them.
        /// </summary>
        private static readonly Thickness LandscapeContentHeaderMargin = new Thickness(0, 24, 0, 0);

        #region Readonly & Static Fields

        /// <summary>
        /// Raised when the user has navigated back using the back-hardware key.
        /// </summary>
        public static event EventHandler BackPress = (param0, param1) =>
        { };

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of this type.
        /// </summary>
        public CompassOverlay()
        {
            InitializeComponent();

            // Workaround to resolve themed images
            CalibrateImagePresenter.Content = new ThemedImage { ThemedSource = "compass.calib.diagram.png" };

            // Lower than the default 100, so this overlay stays beneath overlays with default
            // priority.
            Priority = 1;  // Must display behind the soft buttons
            // Runs alongside the base OnLoaded, which tracks the loaded state.
            Loaded += OnLoaded;
        }

        #endregion

        #region Virtual Methods

        /// <summary>
        /// Raises <see cref="BackPress"/> and then applies the default back handling.
        /// </summary>
        protected internal override bool HandleBack()
        {
            // Raised on every back press that reaches this overlay, including while it is
            // unloaded.
            BackPress(this, null);
            return base.HandleBack();
        }

        #endregion 

        #region Methods

        /// <summary>
        /// Called whenever the overlay is loaded.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var frame = Application.Current.RootVisual as PhoneApplicationFrame;
            var page = frame != null ? frame.Content as PhoneApplicationPage : null;

            // Only listen to orientation changes, if the page actually supports that
            if(page != null && page.SupportedOrientations != SupportedPageOrientation.Portrait)
            {
                HandleOrientation(frame.Orientation);

                // A weak listener lets the frame drop this overlay; a new one is attached on every
                // Loaded, because the base class re-arms Loaded after each unload.
                var listener = new WeakEventListener<CompassOverlay, object, OrientationChangedEventArgs>(this)
                {
                    OnEventAction = (map, o, arg) => OnFrameOrientationChanged(arg)
                };
                frame.OrientationChanged += listener.OnEvent;
            }
        }

        /// <summary>
        /// Called whenever the orientation of the phone has changed.
        /// </summary>
        private void OnFrameOrientationChanged(OrientationChangedEventArgs e)
        {
            HandleOrientation(e.Orientation);
        }

        /// <summary>
        /// Rearranges overlay label to the expected layout. Concretely, the top margin of <see cref="ContentHeader"/> is adjusted, if <paramref name="orientation"/> is not portrait.
        /// </summary>
        /// <param name="orientation">The orientation to rearrange the layout for.</param>
        private void HandleOrientation(PageOrientation orientation)
        {
            // Both PortraitUp and PortraitDown carry the Portrait flag; every other orientation
            // gets the landscape margin.
            ContentHeader.Margin = orientation.HasFlag(PageOrientation.Portrait) ? PortraitContentHeaderMargin : LandscapeContentHeaderMargin;
        }

        #endregion
    }
}

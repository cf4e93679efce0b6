using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// This window class supports all the base functionality the <see cref="OverlayPresenter"/> needs to work.<br />
    /// Subclass it in order to create your own overlays.
    /// </summary>
    public partial class Overlay: UserControl
    {
        #region Readonly & Static Fields

        /// <summary>
        /// Holds the dependency property for retrieving overlay content through the <see cref="OverlayContent"/> property.
        /// </summary>
        public static readonly DependencyProperty OverlayContentProperty = DependencyProperty.Register("OverlayContent", typeof(FrameworkElement), typeof(Overlay), new PropertyMetadata(null));
        /// <summary>
        /// Holds the dependency property for retrieving overlay priority through the <see cref="Priority"/> property.
        /// </summary>
        public static readonly DependencyProperty PriorityProperty = DependencyProperty.Register("Priority", typeof(int), typeof(Overlay), new PropertyMetadata(100, null));

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of this type.
        /// </summary>
        public Overlay()
        {
            InitializeComponent();

            // Setup brush
            var brush = new SolidColorBrush();
            // Throws if the application resources contain no PhoneBackgroundColor entry.
            brush.Color = (Color)Application.Current.Resources["PhoneBackgroundColor"];
            // Subclasses may override this opacity through Background after the base constructor
            // runs.
            brush.Opacity = 0.75;
            Background = brush;

            // Inherit the data context from the overlay.
            LayoutRoot.DataContext = this;

            // Set FlowDirection based on language setting.
            LayoutRoot.FlowDirection = ScreenHelper.FlowDirection;

            // Only Loaded is subscribed here; OnLoaded and OnUnloaded then swap the subscriptions,
            // so one of the two handlers is attached at any time.
            Loaded += OnLoaded;
        }

        #endregion

        #region Virtual Methods

        /// <summary>
        /// Called by the <see cref="OverlayPresenter"/> whenever the back button is pressed<br />
        /// and if the <see cref="Overlay"/> before the chain of responsibility decided to hit back on the WindowsPhone.<br />
        /// Has to return <c>true</c> if the <see cref="Overlay"/> is capable of handling back on its own for the current display.<br />
        /// By default, returns whether the overlay is currently loaded.
        /// </summary>
        /// <returns><c>true</c> if this Overlay instance wants to handle back on its own, <c>false</c> otherwise.</returns>
        protected internal virtual bool HandleBack()
        {
            // Before Loaded or after Unloaded this is false, so the back key is left to the next
            // handler.
            return IsLoaded;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called whenever the overlay is displayed.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Since the overlay is displayed, hooking the event to unhook it again later is more sufficient than unhooking entirely. Still saves memory.
            Loaded -= OnLoaded;
            // Hooking Unloaded here pairs every load with one unload, so the handlers never stack
            // on repeated show and hide.
            Unloaded += OnUnloaded;
            IsLoaded = true;
        }

        /// <summary>
        /// Called whenever the overlay is unloaded from graphics memory.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Re-arms for the next time the overlay is shown.
            Loaded += OnLoaded;
            Unloaded -= OnUnloaded;
            IsLoaded = false;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the overlay priority.<br />
        /// Default is 100.
        /// </summary>
        public int Priority
        {
            get { return (int)GetValue(PriorityProperty); }
            // Only subclasses may change the priority; CompassOverlay uses 1 and DimmerOverlay
            // uses 2.
            protected set { SetValue(PriorityProperty, value); }
        }

        /// <summary>
        /// Gets or sets the overlay content.
        /// </summary>
        public FrameworkElement OverlayContent
        {
            get { return (FrameworkElement)GetValue(OverlayContentProperty); }
            set { SetValue(OverlayContentProperty, value); }
        }

        #endregion

        #region Non-Public Properties

        /// <summary>
        /// Indicates if the overlay is currently loaded into video memory.
        /// </summary>
        private bool IsLoaded { get; set; }

        #endregion
    }
}

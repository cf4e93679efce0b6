using System;
using System.Windows;
using System.Windows.Input;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Displays instructional text and an image above the map region and can close itself upon user interaction.
    /// </summary>
    public partial class InstructionOverlay: Overlay
    {
        #region Readonly & Static Fields

        /// <summary>
        /// Holds the dependency property for retrieving overlay instructions through the <see cref="Instructions"/> property.
        /// </summary>
        public static readonly DependencyProperty InstructionsProperty = DependencyProperty.Register("Instructions", typeof(string), typeof(InstructionOverlay), new PropertyMetadata(null));
        /// <summary>
        /// Holds the dependency property for retrieving the overlay image path through the <see cref="ImagePath"/> property.
        /// </summary>
        public static readonly DependencyProperty ImagePathProperty =  DependencyProperty.Register("ImagePath", typeof(string), typeof(InstructionOverlay), new PropertyMetadata(null));

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of this type.
        /// </summary>
        public InstructionOverlay()
        {
            InitializeComponent();
            // The base constructor already set this; it is set again after this class's
            // InitializeComponent, which sets the XAML content again.
            LayoutRoot.DataContext = this;
            // Button is the element named in the XAML; renaming it there breaks this line.
            Button.Tap += OnButtonTapped;
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs whenever an overlay button is end-tapped by the user.
        /// </summary>
        public event EventHandler<GestureEventArgs> ButtonTapped;

        #endregion

        #region Virtual Methods

        /// <summary>
        /// Called whenever an overlay button is end-tapped by the user.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnButtonTapped(object sender, GestureEventArgs e)
        {
            // Marked handled before subscribers run, so the tap never reaches the map underneath,
            // even when nobody subscribes.
            e.Handled = true;

            // Tested for null because listeners may all be gone; GestureEventArgs comes from
            // System.Windows.Input.
            if(ButtonTapped != null)
            {
                ButtonTapped(this, e);
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the instructional text to display.
        /// </summary>
        public string Instructions
        {
            get { return (string)GetValue(InstructionsProperty); }
            set { SetValue(InstructionsProperty, value); }
        }

        /// <summary>
        /// Gets the relative path to the image to display.
        /// </summary>
        public string ImagePath
        {
            get { return (string)GetValue(ImagePathProperty); }
            set { SetValue(ImagePathProperty, value); }
        }

        #endregion
    }
}

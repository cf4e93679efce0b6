using System.Windows.Controls;

namespace CydeNo.UIComponents.LiveSight
{
    /// <summary>
    /// Loading screen control.
    /// </summary>
    public partial class LoadingScreen : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LoadingScreen" /> class.
        /// </summary>
        public LoadingScreen()
        {
            // Builds the loading view from its XAML, which has only an empty root grid.
            InitializeComponent();
        }
    }
}

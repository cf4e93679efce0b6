using System;
using System.Windows;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// consists of a second overlay which when displayed, stays hidden behind other overlays, but dims the map<br />
    /// Implicitly, this causes other overlays to be visually emphasized, while the map is hidden beneath. Therefore, it is convenient to block user input on the map.<br />
    /// </summary>
    public class DimmerOverlay : Overlay
    {
        #region Readonly & Static Fields

        /// <summary>
        /// Indicated that the <see cref="DimmerOverlay"/> should be or not be displayed.
        /// </summary>
        public static readonly DependencyProperty IsDimmedProperty = DependencyProperty.Register("IsDimmed", typeof(bool), typeof(DimmerOverlay),
                                                        new PropertyMetadata(OnIsDimmedChanged));

        #endregion

        #region Fields

        /// <summary>
        /// Holds the overlay presenter this instance uses to present itself on screen.
        /// </summary>
        private readonly OverlayPresenter presenter;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of <see cref="DimmerOverlay"/>.
        /// </summary>
        /// <param name="presenter">The presenter this instance uses to present itself on screen.</param>
        public DimmerOverlay(OverlayPresenter presenter)
        {
            if(presenter == null)
            {
                throw new ArgumentNullException("presenter");
            }

            // Background is the brush the base constructor created, so this lowers its 0.75
            // opacity to 0.6.
            Background.Opacity = 0.6;
            // Priority 2 places the dimmer just above the compass overlay (1) and beneath overlays
            // with the default of 100.
            Priority = 2;  // Priority directly effects at which ZIndex it is displayed.
            this.presenter = presenter;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets whether the pane overlay should be displayed.
        /// </summary>
        public bool IsDimmed
        {
            get { return (bool)GetValue(IsDimmedProperty); }
            set { SetValue(IsDimmedProperty, value); }
        }

        #endregion
        
        #region Virtual Methods

        /// <summary>
        /// Returns false. The choice on weather to act upon back or not is left to other overlays.
        /// </summary>
        /// <returns>False by default.</returns>
        protected internal override bool HandleBack()
        {
            // Back is never handled here, so it always passes to the other overlays or the page.
            return false;
        }

        /// <summary>
        /// Called whenever <see cref="IsDimmed"/> changes for this instance.
        /// </summary>
        private static void OnIsDimmedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static, so the instance comes from sender.
            var overlay = sender as DimmerOverlay;
            if(overlay == null)
            {
                return;
            }

            // This code IS vital. PageMetadata in a xaml document, is only partially functional in the current release.
            // Silverlight < 4.0 platform/framework do not support TypeConverters, so we can't bind any logical type on the property, other than the object type.
            // -> when bound from XAML, the property always arrives in the form of a string.
            var flag = false;
            // Only the exact text "True" or "False" is parsed; any other string, such as "true" or
            // "1", counts as false.
            if(e.NewValue is string)
            {
                if(((string)e.NewValue).Equals(bool.TrueString) || ((string)e.NewValue).Equals(bool.FalseString))
                {
                    flag = bool.Parse(e.NewValue as string);
                }
            }
            if(e.NewValue is bool)
            {
                // A real bool overrides the string handling; null or any other type means hidden.
                flag = (bool)e.NewValue;
            }

            // The actual code.
            if(flag)
            {
                // Setting true again calls Show again; repeat calls are the presenter's to handle.
                overlay.presenter.Show(overlay);
            }
            else
            {
                overlay.presenter.Hide(overlay);
            }
        }

        #endregion
    }
}

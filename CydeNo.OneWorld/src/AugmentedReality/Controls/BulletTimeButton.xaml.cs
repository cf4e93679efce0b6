/*
 * A button that switches between a "BulletTime" and a "LiveSight" visual state according to its
 * ToBulletTime property. It applies a style taken from its own resources.
 */
using System.Windows;
using System.Windows.Controls;

namespace CydeNo.OneWorld.AugmentedReality.Controls
{
    internal partial class BulletTimeButton : Button
    {
        /// <summary>
        /// Defaults to true, and the callback runs only on later changes to the value.
        /// </summary>
        public static readonly DependencyProperty ToBulletTimeProperty = DependencyProperty.Register("ToBulletTime", typeof(bool), typeof(BulletTimeButton), new PropertyMetadata(true, new PropertyChangedCallback(OnToBulletTimeChanged)));

        public BulletTimeButton()
        {
            this.InitializeComponent();
            // This runs after InitializeComponent because the style is read from the resources
            // that the XAML loads.
            this.Style = this.Resources["BulletTimeButtonStyle"] as Style;
        }

        public bool ToBulletTime
        {
            get { return (bool)GetValue(ToBulletTimeProperty); }
            set { SetValue(ToBulletTimeProperty, value); }
        }

        /// <summary>
        /// The cast uses "as" with a null check, so a sender that is not a BulletTimeButton is
        /// ignored.
        /// </summary>
        private static void OnToBulletTimeChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            var bulletTimeButton = sender as BulletTimeButton;
            if (bulletTimeButton != null)
            {
                bulletTimeButton.HandleStateChanged((bool)args.NewValue);
            }
        }

        private void HandleStateChanged(bool isToBulletTime)
        {
            VisualStateManager.GoToState(this, isToBulletTime ? "BulletTime" : "LiveSight", true);
        }
    }
}

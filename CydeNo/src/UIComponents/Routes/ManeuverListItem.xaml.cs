/*
 * A list item control that takes one bound UIManeuver and picks a visual state for it by comparing
 * the current maneuver with the previous one. The states are public-transport start, transfer,
 * end, station, arrival or normal. Setting ManeuverCollection fires the static change callback,
 * which calls UpdateState on the instance. Fixed icon paths and a blended subtle brush are exposed
 * as properties so the XAML can bind to them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CydeNo.Extensions;
using CydeNo.UIComponents.Helper;

namespace CydeNo.UIComponents.Routes
{
    public partial class ManeuverListItem : UserControl
    {
        #region Fields
        /// <summary>
        /// Maneuver dependency property.
        /// </summary>
        public static readonly DependencyProperty ManeuverCollectionProperty =
                DependencyProperty.Register("ManeuverCollection", typeof(UIManeuver),
                typeof(ManeuverListItem), new PropertyMetadata(OnManeuverCollectionChanged));
        #endregion

        #region Constructor
        public ManeuverListItem()
        {
            InitializeComponent();
            // With the layout root's data context set to the control itself, XAML bindings find
            // ManeuverCollection, the icon paths and SolidSubtleColor by name.
            LayoutRoot.DataContext = this;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Maneuver get/set.
        /// </summary>
        public UIManeuver ManeuverCollection
        {
            get { return (UIManeuver)GetValue(ManeuverCollectionProperty); }
            set
            {
                SetValue(ManeuverCollectionProperty, value);
            }
        }

        public string ExitPtIcon
        {
            get
            {
                return "maneuver/directions_getOff_list.png";
            }
        }

        public string EnterPtIcon
        {
            get
            {
                return "maneuver/directions_getOn_list.png";
            }
        }

        public string TransferPtIcon
        {
            get
            {
                return "maneuver/directions_transfer_list.png";
            }
        }

        public string WalkPtIcon
        {
            get
            {
                return "maneuver/directions_walk_on.png";
            }
        }

        public Brush SolidSubtleColor
        {
            get
            {
                SolidColorBrush subtleBrush = (SolidColorBrush)Application.Current.Resources["PhoneSubtleBrush"];
                var bgColor = ((SolidColorBrush)Application.Current.Resources["PhoneBackgroundBrush"]).Color;

                // Blends the theme's partly transparent subtle brush over the background into an
                // opaque color, weighting each channel by alpha. For example, subtle alpha 153
                // gives weight 0.6, so a subtle red of 255 over a background red of 0 becomes
                // (byte)(153.0 + 0) = 153, with alpha fixed at 255. Each read of the getter builds
                // a new brush.
                double bgAlpha = (subtleBrush.Color.A / 255.0);
                double backgroundAlpha = 1 - bgAlpha;

                SolidColorBrush result = 
                new SolidColorBrush()
                {
                    Color = Color.FromArgb(
                        255,
                        (byte)(subtleBrush.Color.R * bgAlpha + bgColor.R * backgroundAlpha),
                        (byte)(subtleBrush.Color.G * bgAlpha + bgColor.G * backgroundAlpha),
                        (byte)(subtleBrush.Color.B * bgAlpha + bgColor.B * backgroundAlpha))
                };

                return result;
            }
        }
        #endregion

        /// <summary>
        /// Called whenever maneuver changes, this method will update this control.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="args">arguments</param>
        private static void OnManeuverCollectionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // The callback is static, so the instance is taken from the sender, and a sender of
            // any other type is ignored.
            var item = sender as ManeuverListItem;
            if (item != null)
            {
                item.UpdateState();
            }
        }

        private void UpdateState()
        {
            // The checks run in order and the first match wins. The helper tests run before the
            // plain ActionId tests, so a station maneuver that the helper also reports as a
            // transfer shows PtTransfer.
            string state = "Normal";

            if (ManeuverCollection == null)
            {
                // No maneuver is bound, so the control shows the normal state.
            }
            else if (DirectionsHelper.IsStartPtManeuver(ManeuverCollection.CurrentManeuver, ManeuverCollection.PreviousManeuver))
            {
                state = "PtStart";
            }
            else if (DirectionsHelper.IsTransferManeuver(ManeuverCollection.CurrentManeuver, ManeuverCollection.PreviousManeuver))
            {
                state = "PtTransfer";
            }
            else if (DirectionsHelper.IsEndPtManeuver(ManeuverCollection.CurrentManeuver, ManeuverCollection.PreviousManeuver))
            {
                state = "PtEnd";
            }
            else if (ManeuverCollection.CurrentManeuver.ActionId == ManagedActionId.Station)
            {
                state = "PtStation";
            }
            else if (ManeuverCollection.CurrentManeuver.ActionId == ManagedActionId.Arrival)
            {
                state = "EndManeuver";
            }

            // Passing false switches straight to the new state without playing transition
            // animations.
            VisualStateManager.GoToState(this, state, false);
        }
    }
}

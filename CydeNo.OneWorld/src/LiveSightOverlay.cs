/*
 * Shows instructions over a live camera view. Its text, image, background opacity and button
 * visibility follow the OverlayType dependency property. Setting OverlayType runs the change
 * callback, which fills the inherited content for the three types that have a case. Priority 3 is
 * the value OverlayPresenter sorts by, with the lower value shown first.
 */
using System.Globalization;
using System.Windows;
using CydeNo.OneWorld.I18n;

namespace CydeNo.OneWorld
{
    public class LiveSightOverlay : InstructionOverlay
    {
        public enum OverlayTypes
        {
            Undefined,
            Tilt,
            Drag,
            PauseScene,
            InfoBubble,
            PanelExpComp
        }

        /// <summary>
        /// Registered under the name "OverlayType", which is the name bindings and styles must use
        /// even though the field is named differently. The callback runs only when the value
        /// actually changes.
        /// </summary>
        public static readonly DependencyProperty MessageTypeProperty = DependencyProperty.Register(
            "OverlayType", typeof(OverlayTypes), typeof(LiveSightOverlay), new PropertyMetadata(OnOverlayTypeChanged));

        public LiveSightOverlay()
        {
            Priority = 3;
        }

        public OverlayTypes OverlayType
        {
            get { return (OverlayTypes)GetValue(MessageTypeProperty); }
            set { SetValue(MessageTypeProperty, value); }
        }

        public override int GetHashCode()
        {
            return OverlayType.GetHashCode();
        }

        /// <summary>
        /// Static because dependency property metadata requires a static callback. It routes the
        /// new value to the instance whose property changed.
        /// </summary>
        private static void OnOverlayTypeChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            var overlay = sender as LiveSightOverlay;

            if (overlay == null)
            {
                return;
            }

            overlay.SetContentByType((OverlayTypes)args.NewValue);
        }

        /// <summary>
        /// Only Tilt, Drag and PauseScene set text and image. Undefined, InfoBubble and
        /// PanelExpComp leave the earlier content as it was, but they still update the button
        /// visibility.
        /// </summary>
        private void SetContentByType(OverlayTypes types)
        {
            switch (types)
            {
                case OverlayTypes.Tilt:
                {
                    // The tilt message is a format string that takes the title resource as its
                    // argument.
                    Instructions = string.Format(
                        CultureInfo.InvariantCulture, SdkResources.MAPSSDK_LIVESIGHT_TILT_MESSAGE, SdkResources.MAPSSDK_LIVESIGHT_TITLE);
                    ImagePath = ThemedImage.GetThemedImagePath("tiltNotification_arrow.png");
                    // Tilt uses a lighter 0.25 backdrop, while Drag and PauseScene use 0.75.
                    Background.Opacity = 0.25;
                    break;
                }

                case OverlayTypes.Drag:
                {
                    Instructions = SdkResources.MAPSSDK_LIVESIGHT_PUSHPULL_MESSAGE;
                    ImagePath = ThemedImage.GetThemedImagePath("pushpull_notification.png");
                    Background.Opacity = 0.75;
                    break;
                }

                case OverlayTypes.PauseScene:
                {
                    Instructions = SdkResources.MAPSSDK_LIVESIGHT_BULLETTIME_MESSAGE;
                    ImagePath = ThemedImage.GetThemedImagePath("lower_the_phone_notification.png");
                    Background.Opacity = 0.75;
                    break;
                }
            }

            // Only Tilt hides the button. Every other type shows it, including the types that have
            // no case above.
            Button.Visibility = types == OverlayTypes.Tilt ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}

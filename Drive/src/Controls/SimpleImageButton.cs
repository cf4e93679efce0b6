/*
 * A button with a bindable image source and a day-mode flag. Changing the flag raises
 * IsDayModeChanged with the new value, and ISimpleImageButton's Tap and IsEnabled are forwarded
 * explicitly to the button's own members.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Drive.Controls.Interfaces;
using System.Windows.Media;

namespace Drive.Controls
{
    public class SimpleImageButton : Button, ISimpleImageButton
    {
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register(
                "ImageSource",
                typeof(ImageSource),
                typeof(SimpleImageButton),
                null);

        /// <summary>
        /// The default is day mode (true). The callback runs when the stored value changes, not on
        /// a repeated set of the same value.
        /// </summary>
        public static readonly DependencyProperty IsDayModeProperty =
            DependencyProperty.Register(
                "IsDayMode",
                typeof(bool),
                typeof(SimpleImageButton),
                new PropertyMetadata(true, OnIsDayModePropertyChanged));

        public event EventHandler<bool> IsDayModeChanged;

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public bool IsDayMode
        {
            get { return (bool)GetValue(IsDayModeProperty); }
            set { SetValue(IsDayModeProperty, value); }
        }

        private static void OnIsDayModePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var buttonInstance = d as SimpleImageButton;
            // Listeners receive the button as sender and the new flag. Nothing happens if none are
            // subscribed.
            if (buttonInstance.IsDayModeChanged != null)
            {
                buttonInstance.IsDayModeChanged(
                    buttonInstance,
                    (bool)e.NewValue);
            }
        }

        /// <summary>
        /// Interface subscribers are attached to the button's own Tap event, so they see the same
        /// taps as direct subscribers.
        /// </summary>
        event EventHandler<System.Windows.Input.GestureEventArgs> ISimpleImageButton.Tap
        {
            add
            {
                Tap += value;
            }
            remove
            {
                Tap -= value;
            }
        }


        /// <summary>
        /// This passes straight through to the control's IsEnabled.
        /// </summary>
        bool ISimpleImageButton.IsEnabled
        {
            get { return IsEnabled; }
            set { IsEnabled = value; }
        }
    }
}

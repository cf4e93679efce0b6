/*
 * A tappable icon control that raises SecondaryActionTap for single taps only. OnTap records the
 * tap with a TapInterpreter and starts a 350 ms timer. When the timer fires, the event is raised
 * unless the interpreter has since seen a double tap, which OnDoubleTap records. Setting IconUri
 * builds a BitmapImage into SecondaryActionImageSource, and the constructor makes the control the
 * data context of LayoutRoot.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace CydeNo.OneWorld
{
    public partial class SecondaryActionControl : UserControl, ISecondaryAction
    {
        /// <summary>
        /// A null Uri leaves the current image in place, since OnIconUriChanged acts only on
        /// non-null values.
        /// </summary>
        public static readonly DependencyProperty IconUriProperty = DependencyProperty.Register("IconUri", typeof(Uri), typeof(SecondaryActionControl), new PropertyMetadata(null, OnIconUriChanged));
        public static readonly DependencyProperty SecondaryActionImageSourceProperty = DependencyProperty.Register("SecondaryActionImageSource", typeof(ImageSource), typeof(SecondaryActionControl), new PropertyMetadata(null));
        private readonly TapInterpreter tapInterpreter = new TapInterpreter();

        public SecondaryActionControl()
        {
            InitializeComponent();
            this.LayoutRoot.DataContext = this;
        }

        public event SecondaryActionTapEventHandler SecondaryActionTap;

        public Uri IconUri
        {
            get { return (Uri)GetValue(IconUriProperty); }
            set { SetValue(IconUriProperty, value); }
        }

        public ImageSource SecondaryActionImageSource
        {
            get { return (ImageSource)GetValue(SecondaryActionImageSourceProperty); }
            set { SetValue(SecondaryActionImageSourceProperty, value); }
        }

        /// <summary>
        /// The interface event forwards to the public one, so handlers added through either share
        /// one list.
        /// </summary>
        event SecondaryActionTapEventHandler ISecondaryAction.SecondaryActionTap
        {
            add { SecondaryActionTap += value; }
            remove { SecondaryActionTap -= value; }
        }

        /// <summary>
        /// Raises the event at once, without the double-tap delay that OnTap applies.
        /// </summary>
        internal void FireTapped()
        {
            if (SecondaryActionTap != null)
            {
                SecondaryActionTap(this, new SecondaryActionTapEventArgs());
            }
        }

        protected override void OnTap(System.Windows.Input.GestureEventArgs e)
        {
            this.tapInterpreter.RegisterSingleTapEvent(this, e.GetPosition(this));
            base.OnTap(e);

            // Each tap starts its own timer, which stops itself on its first tick.
            var timer = new DispatcherTimer{ Interval = TimeSpan.FromMilliseconds(350) };
            
            timer.Tick += (param0, param1) =>
            {
                timer.Stop();

                if (this.tapInterpreter.IsDoubleTap())
                {
                    return;
                }

                if (this.SecondaryActionTap != null)
                {
                    this.SecondaryActionTap(this, new SecondaryActionTapEventArgs());
                }
            };

            timer.Start();

            // Marking the tap handled stops it from routing further to parent elements.
            e.Handled = true;
        }

        protected override void OnDoubleTap(System.Windows.Input.GestureEventArgs e)
        {
            this.tapInterpreter.RegisterDoubleTapEvent(this, e.GetPosition(this));
            base.OnDoubleTap(e);
        }

        private static void OnIconUriChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var newValue = (Uri)args.NewValue;
            var secondaryActionControl = sender as SecondaryActionControl;

            if (newValue != null && secondaryActionControl != null)
            {
                secondaryActionControl.SecondaryActionImageSource = new BitmapImage(newValue);
            }
        }
    }
}

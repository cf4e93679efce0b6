using System;
using System.Device.Location;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Represents an information bubble that can be displayed on top of a map and is stylable.
    /// </summary>
    internal sealed partial class InfoBubble : UserControl, IDisposable
    {
        /// <summary>
        /// Identifies the <see cref="Data"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(IFlippable), typeof(InfoBubble), new PropertyMetadata(OnDataChanged));

        /// <summary>
        /// Identifies the <see cref="ContentState"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ContentStateProperty = DependencyProperty.Register("ContentState", typeof(string), typeof(InfoBubble), new PropertyMetadata(OnContentStateChanged));

        /// <summary>
        /// Default height of the bubble body in pixels.
        /// </summary>
        private const double DefaultInfoBubbleHeight = 72;

        /// <summary>
        /// Default height of the bubble shadow in pixels.
        /// </summary>
        private const double DefaultInfoBubbleShadowHeight = 10;

        /// <summary>
        /// Render transform origin used before the layout is measured.
        /// </summary>
        private static readonly Point DefaultRenderTransformOrigin = new Point(0.5, (DefaultInfoBubbleHeight - Math.Floor(DefaultInfoBubbleShadowHeight / 2)) / DefaultInfoBubbleHeight);

        /// <summary>
        /// Uses to check a tap event is double tap
        /// </summary>        
        private readonly TapInterpreter tapInterpreter = new TapInterpreter();
        
        /// <summary>
        /// Resolves info bubble base from the flippable content.
        /// </summary>
        private readonly InfoBubbleTemplateResolver resolver;

        /// <summary>
        /// Back field of location
        /// </summary>
        private GeoCoordinate location;

        /// <summary>
        /// Initializes a new instance of the <see cref="InfoBubble"/> class.
        /// </summary>
        /// <param name="resolver">Resolves info bubble base from the flippable content.</param>
        public InfoBubble(InfoBubbleTemplateResolver resolver)
        {
            this.InitializeComponent();

            this.resolver = resolver;

            // Before the first layout pass, actual heights are zero, so this returns the default
            // origin.
            this.RenderTransformOrigin = this.ComputeRenderTransformOrigin();
            this.LayoutUpdated += this.OnInfoBubbleLayoutUpdated;

            // The type is registered with TiltEffect only once, however many bubbles are created.
            if (Microsoft.Phone.Controls.TiltEffect.TiltableItems.IndexOf(typeof(InfoBubble)) == -1)
            {
                Microsoft.Phone.Controls.TiltEffect.TiltableItems.Add(typeof(InfoBubble));
            }

            this.LayoutRoot.FlowDirection = ScreenHelper.FlowDirection;
        }

        /// <summary>
        /// Finalizes an instance of the InfoBubble class.
        /// </summary>
        ~InfoBubble()
        {
        }

        /// <summary>
        /// Occurs when info bubble is tapped.
        /// </summary>
        internal event InfoBubbleTapEventHandler InfoBubbleTap;

        /// <summary>
        /// Occurs when geographic location of info bubble is changed.
        /// </summary>
        internal event EventHandler LocationChanged;

        /// <summary>
        /// Gets or sets Location
        /// </summary>        
        public GeoCoordinate Location
        {
            get
            {
                return this.location;
            }

            set
            {
                // This compares references, because GeoCoordinate does not overload ==. An equal
                // coordinate held in a different object still raises LocationChanged.
                if (this.location == value)
                {
                    return;
                }

                this.location = value;
                if (this.LocationChanged != null)
                {
                    this.LocationChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets Data.
        /// </summary>
        public IFlippable Data
        {
            get
            {
                return (IFlippable)GetValue(InfoBubble.DataProperty);
            }

            set
            {
                SetValue(InfoBubble.DataProperty, value);
            }
        }

        /// <summary>
        /// Sets Child.
        /// </summary>
        public UIElement Child
        {
            set
            {
            }
        }

        /// <summary>
        /// Gets or sets Content state.
        /// </summary>
        public string ContentState
        {
            get
            {
                return (string)GetValue(InfoBubble.ContentStateProperty);
            }

            set
            {
                SetValue(InfoBubble.ContentStateProperty, value);
            }
        }

        /// <summary>
        /// Release used resources.
        /// </summary>
        public void Dispose()
        {
            this.LayoutUpdated -= this.OnInfoBubbleLayoutUpdated;

            var positionData = this.Data as PositionInfoBubbleData;
            if (positionData != null)
            {
                positionData.LocationChanged -= this.OnInfoBubbleDataLocationChanged;
            }

            var content = this.BubbleContent.Content as InfoBubbleBase;
            if (content != null)
            {
                content.DetachBehaviors();
            }
        }

        /// <summary>
        /// Raises the tap event.
        /// </summary>
        internal void FireTapped()
        {
            var evt = this.InfoBubbleTap;
            if (evt != null)
            {
                evt(this, new InfoBubbleTapEventArgs(this.Data));
            }
        }

        /// <summary>
        /// Handles tap events.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnTap(GestureEventArgs e)
        {
            this.tapInterpreter.RegisterSingleTapEvent(this, e.GetPosition(this));

            base.OnTap(e);

            // A single tap is reported only after 350 ms and only if no double tap has been
            // registered by then. A double tap therefore suppresses the tap event.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(350) };
            timer.Tick += (param0, param1) =>
            {
                timer.Stop();

                if (this.tapInterpreter.IsDoubleTap())
                {
                    return;
                }

                var evt = this.InfoBubbleTap;
                if (evt != null)
                {
                    evt(this, new InfoBubbleTapEventArgs(this.Data));
                }
            };

            timer.Start();
            // Marking the tap handled stops it from reaching the map below the bubble.
            e.Handled = true;
        }

        /// <summary>
        /// Handles double tap events.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnDoubleTap(GestureEventArgs e)
        {
            this.tapInterpreter.RegisterDoubleTapEvent(this, e.GetPosition(this));
            base.OnDoubleTap(e);
        }

        /// <summary>
        /// Handles hold events.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnHold(GestureEventArgs e)
        {
            // Handling the hold keeps the press from reaching the map below the bubble.
            e.Handled = true;
            base.OnHold(e);
        }

        /// <summary>
        /// Handles changes to the <see cref="Data"/> dependency property.
        /// </summary>
        /// <param name="sender">Dependency object on which the property was changed.</param>
        /// <param name="args">Event arguments.</param>
        private static void OnDataChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var self = sender as InfoBubble;
            var data = args.NewValue as IFlippable;

            var oldMarker = args.OldValue as BubbleMarker;
            var newMarker = args.NewValue as BubbleMarker;

            // Handlers are moved from the old marker to the new one, so the bubble follows only
            // the current data.
            if (self != null && oldMarker != null)
            {
                oldMarker.LocationChanged -= self.OnInfoBubbleDataLocationChanged;
                oldMarker.IsTiltableChanged -= self.OnInfoBubbleIsTiltableChanged;
            }

            if (self != null && newMarker != null)
            {
                newMarker.LocationChanged += self.OnInfoBubbleDataLocationChanged;
                newMarker.IsTiltableChanged += self.OnInfoBubbleIsTiltableChanged;
            }

            if (data == null)
            {
                return;
            }

            // Data without a known location leaves the previous content and location in place.
            if (data.Location == null || data.Location.IsUnknown)
            {
                return;
            }

            if (self != null)
            {
                self.Location = data.Location;
                // New content replaces the old without detaching the old content's behaviors; only
                // Dispose detaches them.
                var content = self.resolver.GetBubbleBase(data);
                self.BubbleContent.Content = content;
                if (content != null)
                {
                    var behaviors = self.resolver.GetBehaviors(content.GetType());
                    foreach (var behavior in behaviors)
                    {
                        behavior.BubbleData = data;
                        content.AttachBehavior(behavior);
                    }
                }

                self.RenderTransformOrigin = self.ComputeRenderTransformOrigin();
                Microsoft.Phone.Controls.TiltEffect.SetIsTiltEnabled(self, data.IsTiltable);
                // The shadow is hidden for the user's own position marker.
                self.BubbleShadow.Opacity = data is MyPositionInfoBubbleData ? 0 : 1;
                self.ApplyOffset();
            }
        }

        /// <summary>
        /// Handles changes to the <see cref="ContentState"/>  dependency property.
        /// </summary>
        /// <param name="sender">Dependency object on which the property was changed.</param>
        /// <param name="args">Event arguments.</param>
        private static void OnContentStateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var self = sender as InfoBubble;

            // A state might be configured from xaml but data may be available later, so ignore here.
            if (self != null && !string.IsNullOrEmpty(self.ContentState) && self.BubbleContent.Content is InfoBubbleBase)
            {
                BubbleStateManager.TransitionToState((InfoBubbleBase)self.BubbleContent.Content, self.ContentState, false);
            }
        }

        /// <summary>
        /// Handles changes to the <see cref="IFlippable.IsTiltable"/> property.
        /// </summary>
        /// <param name="sender">Property change sender object</param>
        /// <param name="e">Event arguments</param>
        private void OnInfoBubbleIsTiltableChanged(object sender, EventArgs e)
        {
            if (this.Data != null)
            {
                Microsoft.Phone.Controls.TiltEffect.SetIsTiltEnabled(this, this.Data.IsTiltable);
            }
        }

        /// <summary>
        /// Handles changes to the <see cref="IFlippable.Location"/> property.
        /// </summary>
        /// <param name="sender">Property change sender object</param>
        /// <param name="e">Event arguments</param>
        private void OnInfoBubbleDataLocationChanged(object sender, EventArgs e)
        {
            var data = sender as IFlippable;
            if (data != null)
            {
                this.Location = data.Location;
            }
        }

        /// <summary>
        /// Applies info bubble offset to get rid of the empty transparent area at the bottom of the control.
        /// </summary>
        private void ApplyOffset()
        {
        }

        /// <summary>
        /// Calculates transform origin content.
        /// </summary>
        /// <returns>The render origin transformation point.</returns>
        private Point ComputeRenderTransformOrigin()
        {
            Point renderTransformOrigin;
            // The origin sits at the vertical middle of the shadow. With a height of 100 and a
            // shadow of 10, the Y value is (100 - 5) / 100 = 0.95.
            if (this.ActualHeight > 0 && this.BubbleShadow.ActualHeight > 0 && this.ActualHeight > this.BubbleShadow.ActualHeight)
            {
                renderTransformOrigin = new Point(0.5, (this.ActualHeight - (this.BubbleShadow.ActualHeight / 2)) / this.ActualHeight);
            }
            else
            {
                // The default assumes a 72 px body and a 10 px shadow: (72 - 5) / 72 ≈ 0.93.
                renderTransformOrigin = DefaultRenderTransformOrigin;
            }

            return renderTransformOrigin;
        }

        /// <summary>
        /// Handles layout update events.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        private void OnInfoBubbleLayoutUpdated(object sender, EventArgs e)
        {
            this.RenderTransformOrigin = this.ComputeRenderTransformOrigin();
        }
    }
}

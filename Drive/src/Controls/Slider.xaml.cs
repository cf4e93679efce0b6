/*
 * Wraps an inner slider named SliderItem, forwarding its range and value and showing the rounded
 * value as text in ValueTextBlock through a format string. A touch manipulation starts a 200 ms
 * timer. Once it ticks, mouse moves over the control set the value from the pointer's horizontal
 * position. Completing the manipulation stops the timer and drops the move handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;


namespace Drive.Controls
{
    public partial class Slider
    {
        /// <summary>
        /// Starts with an empty delegate, so raising the event works even when no outside handler
        /// is attached.
        /// </summary>
        private event EventHandler<RoutedPropertyChangedEventArgs<Double>> valueChanged = delegate { };
        private DispatcherTimer eventTimer;

        private const String DEFAULT_VALUE_FORMAT = "{0}";
        private String valueFormat;

        /// <summary>
        /// Forwards subscriptions to the private valueChanged field, which OnSliderValueChanged
        /// raises.
        /// </summary>
        public event EventHandler<RoutedPropertyChangedEventArgs<Double>> ValueChanged
        {
            add
            {
                this.valueChanged += value;
            }
            remove
            {
                this.valueChanged -= value;
            }
        }

        public String ValueFormat
        {
            get { return this.valueFormat; }
            set { this.valueFormat = value; UpdateValueTextBlockText(); }
        }

        public Double Minimum
        {
            get { return SliderItem.Minimum; }
            set { SliderItem.Minimum = value; }
        }

        public Double Maximum
        {
            get { return SliderItem.Maximum; }
            set { SliderItem.Maximum = value; }
        }

        public Double Value
        {
            get { 
                return SliderItem.Value; }
            set { SliderItem.Value = value; }
        }

        public Double SmallChange
        {
            get { return SliderItem.SmallChange; }
            set { SliderItem.SmallChange = value; }
        }

        public Slider()
        {
            InitializeComponent();
            
            // This must run after InitializeComponent, because the setter writes to
            // ValueTextBlock.
            ValueFormat = DEFAULT_VALUE_FORMAT;

            // Position tracking begins only after the timer first ticks, 200 ms into a
            // manipulation.
            this.eventTimer = new DispatcherTimer();
            this.eventTimer.Interval = TimeSpan.FromMilliseconds(200);
            this.eventTimer.Tick += OnEventTimerTicked;

            this.ManipulationStarted += OnParentManipulationStarted;
            this.ManipulationCompleted += OnParentManipulationCompleted;
        }

        void OnParentManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            this.eventTimer.Start();
        }

        void OnEventTimerTicked(object sender, EventArgs e)
        {
            // The timer keeps ticking until the manipulation completes, so the handler is removed
            // before it is added again. This keeps MouseMove subscribed at most once.
            RemoveEventListeners();
            
            this.MouseMove += OnParentMouseMoved;
        }

        void OnParentMouseMoved(object sender, MouseEventArgs e)
        {
            this.SetSliderValueFromPoint(e.GetPosition(this));
        }

        private void RemoveEventListeners()
        {
            this.MouseMove -= OnParentMouseMoved;

        }

        /// <summary>
        /// Stopping the timer first keeps a later tick from subscribing the move handler again.
        /// </summary>
        void OnParentManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            this.eventTimer.Stop();
            RemoveEventListeners();
        }

        /// <summary>
        /// Refreshes the text before notifying subscribers, so handlers see the label already
        /// updated.
        /// </summary>
        void OnSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<Double> e)
        {
            UpdateValueTextBlockText();

            if(this.valueChanged != null)
            {
                this.valueChanged(this, e);
            }
        }

        void UpdateValueTextBlockText()
        {
            // Math.Round rounds halves to even, so with the default format a value of 2.5 shows
            // "2" and 3.5 shows "4".
            ValueTextBlock.Text = String.Format(ValueFormat, Math.Round(Value));
        }

        void SetSliderValueFromPoint(Point fingerPosition)
        {
            // The fraction of the width maps onto Minimum..Maximum: X 120 on a 480-wide control
            // with Minimum 0 and Maximum 10 gives 2.5.
            this.Value = this.Minimum + (fingerPosition.X / this.ActualWidth) * (this.Maximum - this.Minimum);
        }
    }
}

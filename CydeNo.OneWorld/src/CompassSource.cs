using System;
using Microsoft.Devices.Sensors;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Wrapper for the managed <see cref="Microsoft.Devices.Sensors.Compass"/>.
    /// </summary>
    internal class CompassSource : ICompassSource
    {
        /// <summary>
        /// Null when the device has no compass; every member checks this field and then does
        /// nothing or returns an empty value.
        /// </summary>
        private readonly Compass compass;

        private EventHandler<ICompassReading> currentValueChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="CompassSource"/> class.
        /// </summary>
        public CompassSource()
        {
            // Compass support is checked once at construction, so IsSupported keeps this answer
            // for the life of the instance.
            this.compass = (Compass.IsSupported) ? new Compass() : null;
        }

        /// <summary>
        /// Occurs when current value is changed.
        /// </summary>
        public event EventHandler<ICompassReading> CurrentValueChanged
        {
            add
            {
                this.currentValueChanged = (EventHandler<ICompassReading>)Delegate.Combine(this.currentValueChanged, value);
            }

            remove
            {
                this.currentValueChanged = (EventHandler<ICompassReading>)Delegate.Remove(this.currentValueChanged, value);
            }
        }

        /// <summary>
        /// Gets the current compass value.
        /// </summary>
        /// <value>The current value.</value>
        public ICompassReading CurrentValue
        {
            get
            {
                // Returns null, not a default reading, while there is no compass or its data is
                // not yet valid, so callers must check for null.
                return ((null != this.compass) && this.compass.IsDataValid) ?
                    (ICompassReading)CompassService.ConvertReadingToInternal(this.compass.CurrentValue) : null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is data valid.
        /// </summary>
        /// <value><c>true</c> if this instance is data valid; otherwise, <c>false</c>.</value>
        public bool IsDataValid
        {
            get { return (null != this.compass) && this.compass.IsDataValid; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is supported.
        /// </summary>
        /// <value><c>true</c> if this instance is supported; otherwise, <c>false</c>.</value>
        bool ICompassSource.IsSupported
        {
            get { return (null != this.compass); }
        }

        /// <summary>
        /// Gets or sets the time between updates.
        /// </summary>
        /// <value>The time between updates.</value>
        public TimeSpan TimeBetweenUpdates
        {
            get { return (null != this.compass) ? this.compass.TimeBetweenUpdates : TimeSpan.Zero; }
            set
            {
                if(null == this.compass)
                    return;
                this.compass.TimeBetweenUpdates = value;
            }
        }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public void Start()
        {
            if(null == this.compass)
                return;
            // The handler is attached before Start, so a start that fails with
            // SensorFailedException still leaves it attached until Stop removes it.
            this.compass.CurrentValueChanged += this.OnCurrentValueChanged;

            // A sensor failure on start is swallowed; the source stays silent and IsDataValid
            // stays false rather than the exception reaching the caller.
            try
            {
                this.compass.Start();
            }
            catch(SensorFailedException)
            {
            }
        }

        /// <summary>
        /// Stops this instance.
        /// </summary>
        public void Stop()
        {
            if(null == this.compass)
                return;
            // Stop may run after the compass is disposed or has failed; both exceptions are
            // swallowed so shutdown can go on.
            try
            {
                this.compass.CurrentValueChanged -= this.OnCurrentValueChanged;
                this.compass.Stop();
            }
            catch(ObjectDisposedException)
            {
            }
            catch(SensorFailedException)
            {
            }
        }

        /// <summary>
        /// Called when current value is changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event argument.</param>
        private void OnCurrentValueChanged(object sender, SensorReadingEventArgs<CompassReading> e)
        {
            // Each raw reading is converted before it reaches subscribers, so they only ever see
            // ICompassReading.
            if(null != this.currentValueChanged)
                this.currentValueChanged(sender, (ICompassReading)CompassService.ConvertReadingToInternal(e.SensorReading));
        }
    }
}

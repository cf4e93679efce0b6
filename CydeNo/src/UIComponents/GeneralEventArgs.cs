namespace CydeNo.UIComponents
{
    using System;

    /// <summary>
    /// General event args for all event arguments.
    /// </summary>
    public class GeneralEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralEventArgs"/> class.
        /// </summary>
        /// <param name="result">Result object that can be used in event handler.</param>
        public GeneralEventArgs(object result)
        {
            // Result may be null; it is set only here, so handlers see the value given at
            // construction.
            this.Result = result;
        }

        /// <summary>
        /// Gets the result object.
        /// </summary>
        public object Result { get; private set; }
    }
}

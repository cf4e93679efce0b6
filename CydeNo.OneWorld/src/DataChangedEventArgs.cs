namespace CydeNo.OneWorld
{
    using System;

    /// <summary>
    /// Represents arguments for the
    /// <see cref="IImageDataProvider.DataChanged" /> event.
    /// </summary>
    public class DataChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets an instance of the <see cref="DataChangedEventArgs" /> class
        /// initialized with an empty data array.
        /// </summary>
        public static readonly DataChangedEventArgs Empty =
            new DataChangedEventArgs(new byte[0]);

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="DataChangedEventArgs" /> class.
        /// </summary>
        /// <param name="data">The new image data</param>
        public DataChangedEventArgs(byte[] data)
        {
            // The array is stored by reference and may be null; Empty holds a zero-length array
            // rather than null.
            this.Data = data;
        }

        /// <summary>
        /// Gets the new image data
        /// </summary>
        public byte[] Data { get; private set; }
    }
}

/*
 * Event data that pairs an integer timestamp with a collection of touch points, both set by the
 * constructor and stored as given.
 */
namespace Nokia.CALTATO
{
    using System;
    using System.Windows;
    using System.Windows.Input;

    public class TouchFrameOnMapEventArgs : EventArgs
    {
        /// <summary>
        /// The setters are internal, so code outside this assembly can read these values but cannot
        /// reassign them.
        /// </summary>
        public int Timestamp { get; internal set; }

        public TouchPointCollection TouchPoints { get; internal set; }

        public TouchFrameOnMapEventArgs(int timeStamp, TouchPointCollection touchPoints)
        {
            this.Timestamp = timeStamp;
            this.TouchPoints = touchPoints;
        }
    }
}

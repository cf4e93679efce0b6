namespace Drive.Controls.Interfaces
{
    using System.Windows.Input;

    /// <summary>
    /// ZoomButtons control interface
    /// </summary>    
    public interface IZoomButtons
    {
        /// <summary>
        /// Occurs when manipulation started
        /// </summary>
        event System.EventHandler<ManipulationStartedEventArgs> ManipulationStarted;
        ///<summary>
        /// Occurs when manipulation delta
        ///</summary>
        event System.EventHandler<ManipulationDeltaEventArgs> ManipulationDelta;
        ///<summary>
        /// Occurs when manipulation completed
        ///</summary>
        event System.EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;

        /// <summary>
        /// Gets actual height
        /// </summary>
        double ActualHeight { get; }
        /// <summary>
        /// Gets actual width
        /// </summary>
        double ActualWidth { get; }

        /// <summary>
        /// Sets a value indicaitng whether or not day mode is active
        /// </summary>
        bool IsDayMode { set; }
    }
}

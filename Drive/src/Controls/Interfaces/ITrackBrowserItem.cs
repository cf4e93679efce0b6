namespace Drive.Controls.Interfaces
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using Microsoft.Phone.Controls;

    /// <summary>
    /// TrackBrowserItem control interface
    /// </summary>
    public interface ITrackBrowserItem
    {
        /// <summary>
        /// Occurs when start button is clicked
        /// </summary>
        event EventHandler<EventArgs> StartButtonClick;
        /// <summary>
        /// Occurs when animation is completed
        /// </summary>
        event EventHandler<EventArgs> AnimationCompleted;
        /// <summary>
        /// Occurs when drag completed
        /// </summary>
        event EventHandler<EventArgs> DragCompleted;
        /// <summary>
        /// Occurs when drag delta
        /// </summary>
        event EventHandler<DragDeltaGestureEventArgs> DragDelta;
        /// <summary>
        /// Occurs when flick
        /// </summary>
        event EventHandler<FlickGestureEventArgs> Flick;

        /// <summary>
        /// Gets rendering transform
        /// </summary>
        Transform RenderTransform { get; }
        /// <summary>
        /// Gets actual width
        /// </summary>
        double ActualWidth { get; }
        /// <summary>
        /// Gets actual height
        /// </summary>
        double ActualHeight { get; }

        /// <summary>
        /// Gets or sets width
        /// </summary>
        double Width { get; set; }
        /// <summary>
        /// Gets or sets height
        /// </summary>
        double Height { get; set; }
        /// <summary>
        /// Gets or sets min width
        /// </summary>
        double MinWidth { get; set; }
        /// <summary>
        /// Gets or sets min height
        /// </summary>
        double MinHeight { get; set; }
        /// <summary>
        /// Gets or sets margin
        /// </summary>
        Thickness Margin { get; set; }
        /// <summary>
        /// Gets or sets track id
        /// </summary>
        uint TrackId { get; set; }        
        /// <summary>
        /// Gets or sets last estimated time
        /// </summary>
        TimeSpan LastEstimatedTime { get; set; }    
        /// <summary>
        /// Gets or sets track name
        /// </summary>
        string TrackName { get; set; }
        /// <summary>
        /// Gets or sets estimation value
        /// </summary>
        string EstimationValue { get; set; }
        /// <summary>
        /// Gets or sets estimation unit
        /// </summary>
        string EstimationUnit { get; set; }
        /// <summary>
        /// Gets or sets distance value
        /// </summary>
        string DistanceValue { get; set; }
        /// <summary>
        /// Gets or sets distance unit
        /// </summary>
        string DistanceUnit { get; set; }

        /// <summary>
        /// Sets the orientation
        /// </summary>
        /// <param name="orientation">Target page orientation</param>
        void SetOrientation(PageOrientation orientation);
        /// <summary>
        /// Slides to position
        /// </summary>
        /// <param name="target">Target position</param>
        void SlideTo(Point target);
        /// <summary>
        /// Stops transition
        /// </summary>
        void StopTransition();
        /// <summary>
        /// Sets the visual state
        /// </summary>
        /// <param name="state">Target state</param>
        void SetVisualState(TrackBrowserItemStates state);
        /// <summary>
        /// Translates the item with given X value.
        /// </summary>
        /// <param name="x">X value</param>
        void TranslateX(double x);

        /// <summary>
        /// Sets the value of given dependency property.
        /// </summary>
        /// <param name="dp">Dependency property</param>
        /// <param name="value">Contained value</param>
        void SetValue(DependencyProperty dp, object value);
    }
}

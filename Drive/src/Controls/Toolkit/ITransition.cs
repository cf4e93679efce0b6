namespace Drive.Controls.Toolkit
{
    using System;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Defines additional method that transitions are having.
    /// </summary>
    public interface ITransition
    {
        /// <summary>
        /// Occurs when animation is completed
        /// </summary>
        event EventHandler Completed;

        /// <summary>
        /// Stops this transition.
        /// </summary>
        void Stop();

        /// <summary>
        /// Retrieve the ClockState for the defined instance of time.
        /// </summary>
        /// <returns>ClockState of the transition.</returns>
        ClockState GetCurrentState();

        /// <summary>
        /// Retrieve the TimeSpan for the defined instance of time.
        /// </summary>
        /// <returns>TimeSpan of the transition.</returns>
        TimeSpan GetCurrentTime();

        /// <summary>
        /// Pauses this transition.
        /// </summary>
        void Pause();

        /// <summary>
        /// Resumes this transition.
        /// </summary>
        void Resume();

        /// <summary>
        /// Seek specific amount of time.
        /// </summary>
        /// <param name="offset">The amount of time to seek.</param>
        void Seek(TimeSpan offset);

        /// <summary>
        /// Seek specific amount of time and stop the animation on the last tick.
        /// </summary>
        /// <param name="offset">The amount of time to seek.</param>
        void SeekAlignedToLastTick(TimeSpan offset);

        /// <summary>
        /// Seek to fill the whole duration.
        /// </summary>
        void SkipToFill();

        /// <summary>
        /// Starts this transition.
        /// </summary>
        void Begin();
    }
}

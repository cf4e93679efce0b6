namespace Drive.Controls.Toolkit
{
    using System;
    using System.Windows.Media.Animation;

    /// <summary>
    /// A transition played by a storyboard.
    /// </summary>
    public class Transition : ITransition
    {
        private readonly Storyboard storyboard;

        public Transition(Storyboard storyboard)
        {
            this.storyboard = storyboard;
            storyboard.Completed += (sender, e) =>
            {
                var handler = Completed;
                if (handler != null)
                    handler(this, e);
            };
        }

        public event EventHandler Completed;

        public void Stop() { storyboard.Stop(); }
        public ClockState GetCurrentState() { return storyboard.GetCurrentState(); }
        public TimeSpan GetCurrentTime() { return storyboard.GetCurrentTime(); }
        public void Pause() { storyboard.Pause(); }
        public void Resume() { storyboard.Resume(); }
        public void Seek(TimeSpan offset) { storyboard.Seek(offset); }
        public void SeekAlignedToLastTick(TimeSpan offset) { storyboard.Seek(offset); }
        public void SkipToFill() { storyboard.SkipToFill(); }
        public void Begin() { storyboard.Begin(); }
    }
}

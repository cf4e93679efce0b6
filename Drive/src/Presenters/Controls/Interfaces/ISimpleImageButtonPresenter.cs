/*
 * Image button contract: start, stop, terminate, a readable and settable IsEnabled, and a Tap
 * event.
 */
using System;
using System.Windows.Input;

namespace Drive.Presenters.Controls.Interfaces
{
    public interface ISimpleImageButtonPresenter
    {
        void Start();
        void Stop();
        void Terminate();

        bool IsEnabled { get; set; }

        event EventHandler<GestureEventArgs> Tap;
    }
}

/*
 * Back-to-my-position contract: Start takes the IRichMapPresenter to work with, Stop ends it, the
 * slide calls take a duration and Tap reports presses.
 */
using System;
using System.Windows.Input;
namespace Drive.Presenters.Controls.Interfaces
{
    public interface IBackToMyPositionPresenter
    {
        void Start(IRichMapPresenter mapPresenter);

        void Stop();

        event EventHandler<GestureEventArgs> Tap;

        void SlideIn(double duration);

        void SlideOut(double duration);
    }
}

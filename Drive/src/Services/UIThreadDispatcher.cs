/*
 * Wraps a Dispatcher so that callbacks are queued with BeginInvoke onto the dispatcher's thread.
 * Dispatch returns without waiting for the callback to run.
 */
using Nokia.CALTATO;
using System.Windows.Threading;

namespace Drive.Services
{
    public class UIThreadDispatcher : IUIThreadDispatcher
    {
        private Dispatcher _dispatcher;

        public UIThreadDispatcher(Dispatcher dispatcher)
        {
            this._dispatcher = dispatcher;
        }

        public void Dispatch(DispatchCallback callback)
        {
            this._dispatcher.BeginInvoke(new System.Action(() => { callback(); }));
        }
    }
}

/*
 * Queues each callback onto the deployment's UI dispatcher, so it runs later on the UI thread, not
 * inside Dispatch.
 */
using System.Windows;
using Nokia.CALTATO;

// ReSharper disable once CheckNamespace
namespace CydeNo.OneWorld
{
    internal class UiThreadDispatcher : IUIThreadDispatcher
    {
        #region Public methods

        public void Dispatch(DispatchCallback callback)
        {
            Deployment.Current.Dispatcher.BeginInvoke(callback);
        }

        #endregion
    }
}

/*
 * Base for commands that report they can always execute; passing a bool to CanExecute also raises
 * CanExecuteChanged, and derived classes supply Execute.
 */
using System;
using System.Windows.Input;

namespace CydeNo.UIProcess.Commands
{
    public abstract class BaseCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Stops re-entry when a handler calls CanExecute with a bool while the event is being
        /// raised.
        /// </summary>
        private bool raisingCanExecuteChanged;

        public virtual bool CanExecute(object parameter)
        {
            // A bool parameter raises CanExecuteChanged when handlers are attached and it is not already being raised.
            if (parameter is bool && CanExecuteChanged != null && !raisingCanExecuteChanged)
            {
                raisingCanExecuteChanged = true;
                try
                {
                    this.CanExecuteChanged(this, EventArgs.Empty);
                }
                finally
                {
                    raisingCanExecuteChanged = false;
                }
            }
            return true;
        }

        public abstract void Execute(object parameter);
    }
}

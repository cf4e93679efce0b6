using System;
using System.Windows.Input;

namespace CydeNo.UIProcess.Commands
{
    /// <summary>
    /// Base for commands. CanExecute always returns true.
    /// </summary>
    public abstract class BaseCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public virtual bool CanExecute(object parameter)
        {
            // A bool parameter raises CanExecuteChanged when handlers are attached.
            if (parameter is bool && CanExecuteChanged != null)
            {
                this.CanExecuteChanged(this, EventArgs.Empty);
            }
            return true;
        }

        public abstract void Execute(object parameter);
    }
}

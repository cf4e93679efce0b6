/*
 * Wraps a parameterless Action as an ICommand: Execute ignores its parameter and invokes the
 * action, CanExecute always returns true, and CanExecuteChanged is never raised, so bound controls
 * stay enabled.
 */
using System;
using System.Windows.Input;

namespace Drive.FrameworkExtensions
{
    public class RelayCommand : ICommand
    {
        private readonly Action action;

        public RelayCommand(Action action)
        {
            this.action = action;
        }

        #region Implementation of ICommand

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            this.action();
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        #endregion
    }
}

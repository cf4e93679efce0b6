/*
 * Adapts a delegate and an optional predicate to ICommand, so callers can bind actions without
 * writing a command class; a command can run only when an action exists and the predicate, if any,
 * passes.
 */
using System;
using System.Windows.Input;

namespace HERE.Common
{
    public class DelegateCommand : ICommand
    {
        protected readonly Action<object> _execute;
        protected readonly Func<object, bool> _canExecute;

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Leaves _execute null, so subclasses must override CanExecute and Execute or the command
        /// never runs.
        /// </summary>
        protected DelegateCommand(Func<object, bool> canExecute)
        {
            _canExecute = canExecute;
        }

        public DelegateCommand(Action<object> execute, Func<object, bool> canExecute = null) : this(canExecute)
        {
            _execute = execute;
        }

        public virtual bool CanExecute(object parameter)
        {
            return _execute != null && (_canExecute == null || _canExecute(parameter));
        }

        public virtual void Execute(object parameter)
        {
            _execute?.Invoke(parameter);
        }

        public void NotifyCanExecuteChanged()
        {
            this.Notify(CanExecuteChanged);
        }
    }
}

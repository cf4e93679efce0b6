/*
 * Wraps a delegate as an ICommand for data binding: the untyped command parameter is cast to T
 * before the action or the optional predicate is called, and the non-generic subclass ignores the
 * parameter and runs a parameterless action.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace CydeNo.OneWorld
{
    internal class GenericCommand<T> : ICommand
    {
        protected readonly Action<T> Action;
        private readonly Func<T, bool> canExecute;

        /// <summary>
        /// Last result of CanExecute. It stays null until the first call, so the first evaluation
        /// always raises CanExecuteChanged, and later calls raise it only when the result flips.
        /// </summary>
        private bool? canBeExecuted;

        public GenericCommand(Action<T> action)
            : this(action, null)
        {
        }

        public GenericCommand(Action<T> action, Func<T, bool> canExecute)
        {
            Debug.Assert(action != null, "Action cannot be null");
            Action = action;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            // Without a predicate the command can always execute.
            var canBe = canExecute == null || canExecute((T)parameter);

            if (canBeExecuted == null || canBe != canBeExecuted.Value)
            {
                canBeExecuted = canBe;
                RaiseCanExecuteChanged();
            }
            return canBe;
        }

        public virtual void Execute(object parameter)
        {
            Action((T)parameter);
        }

        protected void RaiseCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Generic Command class.
    /// 
    /// Ignores the parameter that is passed to command's Execute() and CanExecute()
    /// methods and calls trough supplied Action instead.
    /// </summary>
    internal class GenericCommand : GenericCommand<object>
    {
        public GenericCommand(Action action)
            : base(parameter => action())
        {
        }

        /// <summary>
        /// Passes null because the action built in the constructor ignores its argument.
        /// </summary>
        public override void Execute(object parameter)
        {
            Action(null);
        }
    }
}

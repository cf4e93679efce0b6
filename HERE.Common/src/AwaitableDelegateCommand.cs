using System;
using System.Threading.Tasks;

namespace HERE.Common
{
    /// <summary>
    /// A command whose action returns a task; the task is awaited, so its exception surfaces on
    /// the synchronization context.
    /// </summary>
    public class AwaitableDelegateCommand : DelegateCommand
    {
        private readonly Func<object, Task> _executeAsync;

        public AwaitableDelegateCommand(Func<object, Task> executeAsync, Func<object, bool> canExecute = null)
            : base(canExecute)
        {
            _executeAsync = executeAsync;
        }

        public override bool CanExecute(object parameter)
        {
            return _executeAsync != null && (_canExecute == null || _canExecute(parameter));
        }

        public override async void Execute(object parameter)
        {
            await _executeAsync(parameter);
        }
    }
}

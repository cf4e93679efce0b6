using System;
using System.Threading.Tasks;
using HERE.Account.ViewModels;
using HERE.Common;

namespace HERE.Account.Implementation
{
    /// <summary>
    /// Awaitable command that, when run, becomes the view model's RetryCommand, so the page's
    /// retry repeats the last action the user took.
    /// </summary>
    public class LastUsedAwaitableDelegateCommand : AwaitableDelegateCommand
    {
        private readonly AccountViewModel _viewModel;

        public LastUsedAwaitableDelegateCommand(AccountViewModel viewModel, Func<object, Task> executeAsync, Func<object, bool> canExecute = null)
            : base(executeAsync, canExecute)
        {
            _viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            _viewModel.RetryCommand = this;
            base.Execute(parameter);
        }
    }
}

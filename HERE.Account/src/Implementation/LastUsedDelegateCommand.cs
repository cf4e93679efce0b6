using System;
using HERE.Account.ViewModels;
using HERE.Common;

namespace HERE.Account.Implementation
{
    /// <summary>
    /// Command that, when run, becomes the view model's RetryCommand, so the page's retry repeats
    /// the last action the user took.
    /// </summary>
    public class LastUsedDelegateCommand : DelegateCommand
    {
        private readonly AccountViewModel _viewModel;

        public LastUsedDelegateCommand(AccountViewModel viewModel, Action<object> execute, Func<object, bool> canExecute = null)
            : base(execute, canExecute)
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

/*
 * An always-enabled command whose parameter is cast to a string path, becoming null for any
 * non-string parameter, and passed to NavigationHelper.Navigate.
 */
using System;
using System.Windows.Input;
using Drive.FrameworkExtensions;

namespace Drive.Commands
{
    public class GoToPageCommand : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            string path = parameter as string;
            NavigationHelper.Navigate(path);
        }
    }
}

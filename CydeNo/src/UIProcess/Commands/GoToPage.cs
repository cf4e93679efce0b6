using System.Windows;
using System.Windows.Input;
using CydeNo.Services;
using System;

namespace CydeNo.UIProcess.Commands
{
    /// <summary>
    /// Opens a fixed page URI. It is always executable, and nothing here raises CanExecuteChanged.
    /// </summary>
    public class GoToPage : ICommand
    {
        private readonly string pageToNavigateTo;

        /// <summary>
        /// Set page to navigate to.
        /// </summary>
        /// <param name="page"></param>
        public GoToPage(string page)
        {
            pageToNavigateTo = page;
        }

        /// <summary>
        /// CanExecuteChanged
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Returns true if command can be executed.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Execute command to navigate.
        /// </summary>
        /// <param name="parameter"></param>
        public void Execute(object parameter)
        {
            // Unlike ContextChangeCommand, this logs no analytics, sets no navigation message and
            // leaves the back stack alone.
            CydeNo.OneWorld.Extensions.Navigate(Application.Current, new Uri(pageToNavigateTo, UriKind.RelativeOrAbsolute));
        }
    }
}

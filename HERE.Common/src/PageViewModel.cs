using System;

namespace HERE.Common
{
    /// <summary>
    /// Represents a page "View Model" in an MVVM way, provides goBack command.
    /// </summary>
    public abstract class PageViewModel : ViewModel, IDisposable
    {
        private INavigator _navigator;

        /// <summary>
        /// Navigator for the page view navigation.
        /// </summary>
        public INavigator Navigator
        {
            get
            {
                return _navigator;
            }
            set
            {
                // Assigning the same instance does nothing, avoiding a duplicate subscription and
                // a spurious notification.
                if (_navigator != value)
                {
                    var oldValue = _navigator;
                    _navigator = value;

                    RaisePropertyChanged("Navigator");

                    // Moves the subscription from the old navigator to the new one and refreshes
                    // the command, since CanGoBack depends on which navigator is set.
                    UpdateGoBackCommand(oldValue, _navigator);
                }
            }
        }

        /// <summary>
        /// Command to go back from the page view.
        /// </summary>
        public DelegateCommand GoBackCommand { get; protected set; }

        /// <summary>
        /// Default initializing constructor.
        /// </summary>
        protected PageViewModel()
        {
            // Both lambdas ignore the command parameter.
            GoBackCommand = new DelegateCommand(
                parameter => GoBack(),
                parameter => CanGoBack());
        }

        private void UpdateGoBackCommand(INavigator oldValue, INavigator newValue)
        {
            if (oldValue != null)
            {
                oldValue.CanGoBackChanged -= OnCanGoBackChanged;
            }

            if (newValue != null)
            {
                newValue.CanGoBackChanged += OnCanGoBackChanged;
            }

            GoBackCommand.NotifyCanExecuteChanged();
        }

        private void OnCanGoBackChanged(object sender, bool e)
        {
            GoBackCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Method to dispose of the page view. Unsubscribes from GoBack command.
        /// </summary>
        public virtual void Dispose()
        {
            // Unsubscribes from the current navigator; the Navigator property keeps its value.
            UpdateGoBackCommand(Navigator, null);
        }

        /// <summary>
        /// Behavior of Can Go Back command: ask if it is possible to go back from the page view.
        /// </summary>
        public virtual bool CanGoBack()
        {
            return Navigator != null && Navigator.CanGoBack;
        }

        /// <summary>
        /// Behavior of Go Back command: go back from the page view.
        /// </summary>
        protected virtual void GoBack()
        {
            // Requires Navigator to be set; CanGoBack returns false without one.
            Navigator.GoBack();
        }
    }
}

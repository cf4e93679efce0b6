/*
 * Base class for account flow pages. It holds shared services, tracks an error state that raises
 * StateChanged only on an actual change, and navigates to account pages through PageNameResolver.
 * LastUsedCommand resets the state to Normal and reruns whatever RetryCommand has been assigned.
 * The analytics current page is refreshed whenever the back command's CanExecute changes, and
 * Dispose removes that subscription. Suspend and Resume forward saved state to the page name
 * resolver when one is present.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using HERE.Account.Common;
using HERE.Account.Analytics;
using HERE.Account.Implementation;
using HERE.Analytics;
using HERE.Common;


namespace HERE.Account.ViewModels
{
    public abstract class AccountViewModel : PageViewModel
    {
        public enum PageState
        {
            Normal,
            NetworkError,
            GenericError,            
            TermsAndConditionsError
        }

        private PageState _state;
        public PageState State
        {
            get
            {
                return _state;
            }
            protected set
            {
                // Same-value assignments are ignored, so listeners see each change once.
                if (_state != value)
                {
                    _state = value;
                    this.Notify(StateChanged, _state);
                }
            }
        }
        
        public bool IsFirstTimeUse { get { return FtuService.IsFirstTimeUse; } }

        public string ApplicationName { get { return TextService.ApplicationNameText; } }

        protected readonly TextService TextService;
        protected readonly AnalyticsLogger Analytics;
        protected readonly IFtuService FtuService;
        protected readonly IPageNameResolver PageNameResolver;

        /// <summary>
        /// Null when the navigator does not implement IAccountNavigator.
        /// </summary>
        protected IAccountNavigator AccountNavigator { get { return Navigator as IAccountNavigator; } }

        public ICommand LastUsedCommand { get; private set; }
        public ICommand FinishFtuCommand { get; private set; }
        public ICommand RetryCommand { get; set; }

        public event EventHandler<PageState> StateChanged;

        protected AccountViewModel(IAnalyticsService analyticsService, IFtuService ftuService, TextService textService, IPageNameResolver pageNameResolver)
        {
            TextService = textService;
            FtuService = ftuService;
            PageNameResolver = pageNameResolver;
            Analytics = new AnalyticsLogger(analyticsService, ftuService);

            // State is reset before the retry so the error display clears first; with no
            // RetryCommand, only the reset happens.
            LastUsedCommand = new DelegateCommand(_ =>
                {
                    State = PageState.Normal;
                    if (RetryCommand != null) RetryCommand.Execute(null);
                });

            FinishFtuCommand = new DelegateCommand(_ => FinishFtu());

            // Dispose removes this handler, so the command no longer references this view model
            // afterwards.
            GoBackCommand.CanExecuteChanged += OnCanExecuteChanged;
        }

        public override void Dispose()
        {
            base.Dispose();
            GoBackCommand.CanExecuteChanged -= OnCanExecuteChanged;
        }

        public virtual void Suspend(IDictionary<string, object> state)
        {
            if (null != PageNameResolver)
            {
                PageNameResolver.Suspend(state);
            }
        }

        public virtual void Resume(IDictionary<string, object> state)
        {
            if (null != PageNameResolver)
            {
                PageNameResolver.Resume(state);
            }
        }

        private void OnCanExecuteChanged(object sender, EventArgs e)
        {
            // Uses an empty string when no navigator is set.
            Analytics.CurrentPage = Navigator != null ? Navigator.CurrentSourcePageType : string.Empty;
        }

        protected void Navigate(AccountPages page)
        {
            // Pages the resolver maps to null are skipped without navigating.
            var pageName = PageNameResolver.GetAccountPageName(page);
            if (null != pageName)
            {
                Navigator.Navigate(pageName);
            }
        }

        protected void FinishFtu()
        {
            // Order matters: the flow is marked finished, the main page is opened, and then the
            // account pages are removed from the back stack.
            FtuService.FinishAccountFlow();
            Navigate(AccountPages.ApplicationMainPage);            
            AccountNavigator.ClearAccountFromStack();
        }
    }
}

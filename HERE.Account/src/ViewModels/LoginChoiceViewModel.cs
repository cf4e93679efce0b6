/*
 * Offers the three choices of the login choice page as LastUsedDelegateCommand instances bound to
 * this view model. Sign in opens the HERE sign-in page. Sign up opens the Facebook sign-up page
 * rather than an email form. Start now skips account setup entirely.
 */
using HERE.Account.Analytics;
using HERE.Account.Implementation;
using HERE.Analytics;
using System;
using System.Windows.Input;

namespace HERE.Account.ViewModels
{
  /// <summary>
  /// View Model for Login Choice page.
  /// </summary>
  public class LoginChoiceViewModel : AccountViewModel
  {
    /// <summary>
    /// Gets the SignInCommand
    /// </summary>
    public ICommand SignInCommand
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets the SignUpCommand
    /// </summary>
    public ICommand SignUpCommand
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets the StartNowCommand
    /// </summary>
    public ICommand StartNowCommand
    {
      get;
      private set;
    }

    public LoginChoiceViewModel(IAnalyticsService analyticsService,
                               IFtuService ftuService,
                               TextService textService,
                               Common.IPageNameResolver pageNameResolver)
      : base(analyticsService, ftuService, textService, pageNameResolver)
    {
      // Create commands
      SignInCommand = new LastUsedDelegateCommand(this, _ => Navigate(AccountPages.HereSignInPage));
      SignUpCommand = new LastUsedDelegateCommand(this, _ => Navigate(AccountPages.FacebookSignupPage));
      StartNowCommand = new LastUsedDelegateCommand(this, _ => OnStartNow());
    }

    private void OnStartNow()
    {
      // First time use is finished first, then the skipped-sign-up event is logged with an empty
      // argument array, and finally the account navigator's stack is cleared.
      FinishFtu();
      this.Analytics.LogEvent(AnalyticsEventConstants.AnalyticsLoggerEvent.HEREMapsSkippedSignUp, new Object[0]);    
      this.AccountNavigator.ClearStack();
    }   
  }
}

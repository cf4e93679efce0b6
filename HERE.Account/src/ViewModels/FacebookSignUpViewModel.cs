/*
 * Runs the Facebook sign-up flow behind a command: OnFacebookSignUpAsync hands the work to a
 * LatestWinsTaskExecutor, which supplies the cancellation token. LoggedFacebookSignUpAsync logs
 * the sign-up event and then calls FacebookSignUpAsync, which asks the broker for a Facebook token
 * in SignUp state and passes it to the base class sign-in. Any exception along this path only sets
 * FacebookSignInFailed. Dispose cancels the task the executor still owns. A second command sends
 * the user to the email sign-up page instead.
 */
using HERE.Account.Analytics;
using HERE.Account.Common;
using HERE.Account.Exceptions;
using HERE.Account.Implementation;
using HERE.Analytics;
using HERE.Common;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using SignUpUtilities = HERE.Account.Implementation.SignUpUtilities;

namespace HERE.Account.ViewModels
{
  /// <summary>
  /// Facebook Sign Up ViewModel
  /// </summary>
  public class FacebookSignUpViewModel : FacebookAuthenticationViewModel
  {
    private readonly IFacebookAuthenticationService _loginBroker;

    /// <summary>
    /// Gets the FacebookSignUpCommand
    /// </summary>
    public ICommand FacebookSignUpCommand
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets SignUpUsingEmailCommand
    /// </summary>
	public ICommand SignUpUsingEmailCommand
    {
      get;
      private set;
    }

    private readonly LatestWinsTaskExecutor _facebookSignInTaskExecutor = new LatestWinsTaskExecutor();

    public FacebookSignUpViewModel(IAccountService accountService,
                                    IFacebookAuthenticationService loginBroker,
                                    IAnalyticsService analyticsService,
                                    IFtuService ftuService,
                                    TextService textService,
                                    IPageNameResolver pageNameResolver)
      : base(accountService, analyticsService, ftuService, textService, pageNameResolver)
    {
      _loginBroker = loginBroker;

      // Create commands
      FacebookSignUpCommand = new LastUsedAwaitableDelegateCommand(this, _ => OnFacebookSignUpAsync());
      SignUpUsingEmailCommand = new LastUsedDelegateCommand(this, _ => Navigate(AccountPages.HereSignupPage));
    }

    /// <summary>
    /// Dispose
    /// </summary>
    public override void Dispose()
    {
      // Cancels the sign-up task still held by the executor, if any, when the view model is
      // disposed.
      _facebookSignInTaskExecutor.CancelOwnedTask();
    }

    protected override void GoBack()
    {
      // The back event is logged with IsFirstTimeUse before the base class navigates away.
      Analytics.LogEvent(AnalyticsEventConstants.AnalyticsLoggerEvent.HEREMapsUserBackedFromUsingAccount, IsFirstTimeUse);
      base.GoBack();
    }

    private async Task OnFacebookSignUpAsync()
    {
      try
      {
        // Cleared before each attempt so a failure from an earlier try does not stay shown; any
        // exception from the executor, cancellation included, sets it back to true.
        FacebookSignInFailed = false;
        await _facebookSignInTaskExecutor.ExecuteAsync(ft => LoggedFacebookSignUpAsync(ft));
      }
      catch (Exception)
      {
        FacebookSignInFailed = true;
      }
    }

    private async Task LoggedFacebookSignUpAsync(CancellationToken token)
    {
      Analytics.LogEvent(AnalyticsEventConstants.AnalyticsLoggerEvent.HEREMapsFacebookSignUp);
      await FacebookSignUpAsync(token);
    }

    private async Task FacebookSignUpAsync(CancellationToken token)
    {
      string facebookToken = await _loginBroker.SignInAsync(AuthenticationState.SignUp, token);
      // A null or empty token from the broker ends the flow quietly: nothing is thrown, so
      // FacebookSignInFailed stays false.
      if (string.IsNullOrEmpty(facebookToken))
        return;
      await SignInWithFacebookTokenAndStartAsync(facebookToken, AuthenticationState.SignUp);
    }
  }
}

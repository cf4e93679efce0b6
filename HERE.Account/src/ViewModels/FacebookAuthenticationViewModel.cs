/*
 * Runs Facebook sign-in for the account pages. A protocol launch URI is unpacked into query
 * parameters, and its access token and AuthenticationState are stored in fields. The parameterless
 * sign-in routine reads those fields, sends the token to the account service inside a task
 * executor, and navigates to the page chosen for that state. Subclasses can skip the URI and enter
 * through the protected overload with a token and state they already hold.
 * IsFacebookSignInInProgress and FacebookSignInFailed bracket each attempt for binding. A
 * terms-acceptance failure switches the page state and keeps the reacceptance token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using HERE.Common;
using HERE.Analytics;
using HERE.Account.Common;
using HERE.Account.Exceptions;
using HERE.Account.Implementation;

namespace HERE.Account.ViewModels
{
	public class FacebookAuthenticationViewModel : AccountViewModel
	{
		private readonly IAccountService _accountService;
        private bool _facebookSignInFailed;
        private bool _isFacebookSignInInProgress;
        /// <summary>
        /// Set only when sign-in throws TermsAcceptanceRequiredException, holding that exception's
        /// token; it is protected so derived classes can read it.
        /// </summary>
        protected string ReacceptanceToken;
        private string _facebookToken;

        /// <summary>
        /// Chooses both the terms handling and the page shown after sign-in, so it must be set
        /// before the parameterless sign-in routine runs.
        /// </summary>
        protected AuthenticationState FacebookAuthenticationState { get; private set; }

        /// <summary>
        /// Like IsFacebookSignInInProgress, raises PropertyChanged only when the value actually
        /// changes.
        /// </summary>
        public bool FacebookSignInFailed
        {
            get => _facebookSignInFailed;
            protected set
            {
                if (value != _facebookSignInFailed)
                {
                    _facebookSignInFailed = value;
                    RaisePropertyChanged(nameof(FacebookSignInFailed));
                }
            }
        }

        public bool IsFacebookSignInInProgress
        {
            get => _isFacebookSignInInProgress;
            private set
            {
                if (value != _isFacebookSignInInProgress)
                {
                    _isFacebookSignInInProgress = value;
                    RaisePropertyChanged(nameof(IsFacebookSignInInProgress));
                }
            }
        }

        private readonly LatestWinsTaskExecutor _taskExecutor = new LatestWinsTaskExecutor();

        public FacebookAuthenticationViewModel(IAccountService accountService, IAnalyticsService analyticsService, IFtuService ftuService, TextService textService, IPageNameResolver pageNameResolver) : base(analyticsService, ftuService, textService, pageNameResolver)
        {
            _accountService = accountService;
        }

        /// <summary>
        /// Cancels the token handed to SignInFromFacebookAsync and page selection, so a sign-in
        /// still running when the page is disposed is abandoned.
        /// </summary>
        public override void Dispose()
        {
            _taskExecutor.CancelOwnedTask();
        }

        /// <summary>
        /// Never throws to its caller. A URI without both "access_token" and "state" sets
        /// FacebookSignInFailed directly, and any exception, including those rethrown by the inner
        /// routine, is caught and turned into the same flag.
        /// </summary>
        public async Task SignInWithFacebookProtocolAsync(Uri facebookAuthenticationUri)
        {
            try
            {
                IsFacebookSignInInProgress = true;
                FacebookSignInFailed = false;

                var authenticationParameters = GetAuthenticationParameters(facebookAuthenticationUri);
                if (authenticationParameters.ContainsKey("access_token") && authenticationParameters.ContainsKey("state"))
                {
                    string accessToken = authenticationParameters["access_token"];
                    if (Enum.TryParse(authenticationParameters["state"], out AuthenticationState state))
                    {
                        FacebookAuthenticationState = state;
                        _facebookToken = accessToken;
                        await SignInWithFacebookTokenAndStartAsync();
                    }
                    else
                    {
                        // Caught by the catch below in this same method, so an unparsable state
                        // ends as FacebookSignInFailed = true.
                        throw new ArgumentException("Invalid authentication state", nameof(facebookAuthenticationUri));
                    }
                }
                else
                {
                    FacebookSignInFailed = true;
                }
            }
            catch (Exception)
            {
                FacebookSignInFailed = true;
            }
            finally
            {
                IsFacebookSignInInProgress = false;
            }
        }

        /// <summary>
        /// Stores the given token and state in the fields the parameterless routine reads, then
        /// delegates to it.
        /// </summary>
        protected Task SignInWithFacebookTokenAndStartAsync(string accessToken, AuthenticationState state)
        {
            _facebookToken = accessToken;
            FacebookAuthenticationState = state;
            return SignInWithFacebookTokenAndStartAsync();
        }

        /// <summary>
        /// A terms-acceptance failure is absorbed into the page state, while every other exception
        /// sets FacebookSignInFailed and is rethrown.
        /// </summary>
        protected async Task SignInWithFacebookTokenAndStartAsync()
        {
            try
            {
                State = PageState.Normal;
                IsFacebookSignInInProgress = true;
                FacebookSignInFailed = false;

                // A SignUp state means terms were accepted during sign-up, so the call goes
                // through ReacceptTermsIfNeededAsync; any other state calls the service directly.
                bool userAlreadyAcceptedTerms = FacebookAuthenticationState == AuthenticationState.SignUp;
                await _taskExecutor.ExecuteAsync(async token =>
                {
                    // Wrapped in a delegate so the same call can either be handed to
                    // ReacceptTermsIfNeededAsync or awaited directly.
                    Func<Task> signInTask = () => _accountService.SignInFromFacebookAsync(_facebookToken, token);
                    if (userAlreadyAcceptedTerms)
                    {
                        await SignUpUtilities.ReacceptTermsIfNeededAsync(signInTask, _accountService, token);
                    }
                    else
                    {
                        await signInTask();
                    }

                    // Runs inside the executor delegate, so navigation and the stack clear happen
                    // only after the sign-in call completes without throwing.
                    AccountPages nextPage = await GetPageFromState(FacebookAuthenticationState, token);
                    NavigateToCompletedPage(nextPage);
                    AccountNavigator.ClearStack();
                });
            }
            catch (TermsAcceptanceRequiredException exception)
            {
                // Not rethrown; the page switches to its terms error state instead of the failed
                // flag.
                State = PageState.TermsAndConditionsError;
                ReacceptanceToken = exception.Token;
            }
            catch (Exception)
            {
                FacebookSignInFailed = true;
                throw;
            }
            finally
            {
                IsFacebookSignInInProgress = false;
            }
        }

        /// <summary>
        /// SignIn goes to GetSignInCompletedPage, which is currently the main page; SignUp goes to
        /// HereAlmostDonePage; any other value falls back to the main page.
        /// </summary>
        private async Task<AccountPages> GetPageFromState(AuthenticationState state, CancellationToken cancellationToken)
        {
            switch (state)
            {
                case AuthenticationState.SignIn:
                    return GetSignInCompletedPage();
                case AuthenticationState.SignUp:
                    return AccountPages.HereAlmostDonePage;
                default:
                    return AccountPages.ApplicationMainPage;
            }
        }

        protected AccountPages GetSignInCompletedPage()
        {
            return AccountPages.ApplicationMainPage;
        }

        /// <summary>
        /// Reaching the main page finishes the FTU flow instead of navigating; any other page is
        /// navigated to.
        /// </summary>
        protected void NavigateToCompletedPage(AccountPages page)
        {
            if (page == AccountPages.ApplicationMainPage)
                FinishFtu();
            else
                Navigate(page);
        }

        /// <summary>
        /// Accepts only URIs whose original string starts with the protocol prefix. The remainder
        /// after removing the prefix is converted back to a URI and its parameters are parsed.
        /// Anything else yields an empty dictionary, which the caller treats as a failed sign-in.
        /// </summary>
        private static IReadOnlyDictionary<string, string> GetAuthenticationParameters(Uri facebookAuthenticationUri)
        {
            if (facebookAuthenticationUri != null &&
                facebookAuthenticationUri.OriginalString.StartsWith("/Protocol?encodedLaunchUri="))
            {
                var encoded = facebookAuthenticationUri.ToString().Replace("/Protocol?encodedLaunchUri=", string.Empty).ToUri();
                if (encoded != null)
                {
                    return encoded.ParseParameters();
                }
            }
            return new Dictionary<string, string>();
        }
	}
}

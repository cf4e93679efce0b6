/*
 * Lets the user accept or refuse terms that a silent sign-in reports as needing acceptance: Agree
 * accepts them and finishes the FTU flow, Disagree signs out and finishes it, and two commands
 * open the terms and privacy links. Agree and Disagree both reset the page state, run their work
 * through one shared executor, and translate failures: network and unexpected errors show the
 * network error state, an embargo or no signed-in user still finish the flow, and cancellation
 * leaves the state as it is. Accepting tries a silent sign-in first and, only when that throws a
 * terms-acceptance exception, sends the exception's token and signs in again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using HERE.Account.Common;
using HERE.Account.Exceptions;
using HERE.Account.Implementation;
using HERE.Analytics;
using HERE.Common;

namespace HERE.Account.ViewModels
{
    public class TermsConditionsChangedViewModel : AccountViewModel
    {
        private readonly IAccountService _accountService;
        /// <summary>
        /// Shared by Agree and Disagree; each run it starts receives a cancellation token.
        /// </summary>
        private readonly LatestWinsTaskExecutor _acceptTaskExecutor = new LatestWinsTaskExecutor();   

        public TermsConditionsChangedViewModel(IAccountService accountService, IAnalyticsService analyticsService, IFtuService ftuService, TextService textService, IPageNameResolver pageNameResolver):
            base (analyticsService, ftuService, textService, pageNameResolver)
        {
            _accountService = accountService;
            AgreeCommand = new AwaitableDelegateCommand(_ => OnTermsAcceptedAsync());
            // Not awaited, so failures are handled only by the catch blocks inside
            // OnTermsRefusedAsync.
            DisagreeCommand = new DelegateCommand(_ => { OnTermsRefusedAsync(); });
            TermsCommand = new DelegateCommand(_ => Navigator.Navigate(Configuration.ServiceTermsUri.
                ToUri()));
            PrivacyCommand = new DelegateCommand(_ => Navigator.Navigate(Configuration.PrivacyPolicyUri.
                ToUri()));
        }

        public ICommand AgreeCommand { get; private set; }
        public ICommand TermsCommand { get; private set; }
        public ICommand PrivacyCommand { get; private set; }
        public ICommand DisagreeCommand { get; private set; }

        private async Task OnTermsAcceptedAsync()
        {
            try
            {
                // Clears an earlier NetworkError so that a retry starts from the normal view.
                State = PageState.Normal;
                await _acceptTaskExecutor.ExecuteAsync(AcceptTermsAndFinishFtuAsync);
            }
            catch (NetworkException)
            {
                State = PageState.NetworkError;
            }
            catch (EmbargoedCountryException)
            {
                FinishFtu();
            }
            catch (NotSignedInException)
            {
                // Nobody is signed in (any more), so no terms are left to accept or refuse.
                FinishFtu();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
                State = PageState.NetworkError;
            }
        }

        private async Task OnTermsRefusedAsync()
        {
            try
            {
                State = PageState.Normal;
                // The method group binds to the token-taking overload below, which does the
                // sign-out; this overload only adds the state handling.
                await _acceptTaskExecutor.ExecuteAsync(OnTermsRefusedAsync);
            }
            catch (NetworkException)
            {
                State = PageState.NetworkError;
            }
            catch (EmbargoedCountryException)
            {
                FinishFtu();
            }
            catch (NotSignedInException)
            {
                // Nobody is signed in (any more), so no terms are left to accept or refuse.
                FinishFtu();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
                State = PageState.NetworkError;
            }
        }

        private async Task OnTermsAcceptedAsync(CancellationToken token)
        {
            // Stays null when the first silent sign-in succeeds, so the acceptance step is
            // skipped.
            string termsReacceptanceToken = null;
            try
            {
                await _accountService.SilentSignInAsync(token);
            }
            catch (TermsAcceptanceRequiredException e)
            {
                termsReacceptanceToken = e.Token;
            }

            // Example: the sign-in throws with token "t", so "t" is accepted and the sign-in
            // repeats; if the first sign-in had succeeded, nothing more would run here.
            if (termsReacceptanceToken != null)
            {
                await _accountService.AcceptTermsAsync(termsReacceptanceToken, token);
                // Any exception here, including a second terms demand, propagates to the calling
                // command's catch blocks.
                await _accountService.SilentSignInAsync(token);
            }
        }

        private async Task AcceptTermsAndFinishFtuAsync(CancellationToken token)
        {
            await OnTermsAcceptedAsync(token);
            // Reached only when accepting did not throw; the caller's catch blocks handle the
            // other outcomes.
            FinishFtu();
        }

        private async Task OnTermsRefusedAsync(CancellationToken token)
        {
            // If sign-out throws, FinishFtu is skipped and the caller's catch blocks decide the
            // outcome.
            await _accountService.SignOutAsync(token);
            FinishFtu();
        }
    }
}

/*
 * Account operations: create an account, sign in through Facebook, by email and password or
 * silently, update settings, sign out, accept terms and request password resets, each cancellable
 * by token. Callers subscribe to events for account changes, background exceptions, terms changes
 * and sign-ins, the last tagged with a SignInType.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using HERE.Account.Exceptions;

namespace HERE.Account
{
    public interface IAccountService : IDisposable
    {
        bool IsUnsupportedRegion { get; }
        IAccount SignedInAccount { get; }
        bool IsSignedInWithValidToken { get; }

        Task ResumeAsync();

        event EventHandler<IAccount> AccountChanged;
        event ExceptionHandler BackgroundExceptionHandler;
        event EventHandler<TermsAcceptanceRequiredException> TermsChanged;
        event EventHandler<SignInType> SignedIn;

        Task CreateAccountAsync(string email, string firstName, string lastName,
            DateTime dayOfBirth, string password, CancellationToken token);

        Task<IAccount> SignInFromFacebookAsync(string accessToken, CancellationToken token);
        Task<IAccount> SignInFromHereAsync(string email, string password, CancellationToken token);
        Task<IAccount> SilentSignInAsync(CancellationToken token);

        Task UpdateAccountInformationAsync(bool marketingEnabled, CancellationToken token);
        Task SignOutAsync(CancellationToken token);
        /// <summary>
        /// The terms page takes this token from the TermsAcceptanceRequiredException that
        /// SilentSignInAsync throws.
        /// </summary>
        Task AcceptTermsAsync(string termsReacceptanceToken, CancellationToken token);
        Task RequestPasswordResetAsync(string email, CancellationToken token);

    }
}

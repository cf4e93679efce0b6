using System;
using System.Threading;
using System.Threading.Tasks;
using HERE.Account.Exceptions;

namespace HERE.Account.Phone.DisabledServices
{
    /// <summary>
    /// Account service used when the account component is turned off: nobody is signed in, the
    /// region counts as unsupported so no sign-in is offered, and account operations are refused.
    /// </summary>
    public class DisabledAccountService : IAccountService
    {
        public bool IsUnsupportedRegion { get { return true; } }
        public IAccount SignedInAccount { get { return null; } }
        public bool IsSignedInWithValidToken { get { return false; } }

        public event EventHandler<IAccount> AccountChanged { add { } remove { } }
        public event ExceptionHandler BackgroundExceptionHandler { add { } remove { } }
        public event EventHandler<TermsAcceptanceRequiredException> TermsChanged { add { } remove { } }
        public event EventHandler<SignInType> SignedIn { add { } remove { } }

        public Task ResumeAsync()
        {
            return Task.FromResult<object>(null);
        }

        public Task<IAccount> SilentSignInAsync(CancellationToken token)
        {
            return Task.FromResult<IAccount>(null);
        }

        public Task SignOutAsync(CancellationToken token)
        {
            return Task.FromResult<object>(null);
        }

        public Task CreateAccountAsync(string email, string firstName, string lastName, DateTime dayOfBirth, string password, CancellationToken token)
        {
            throw new NotSupportedException("The account service is disabled");
        }

        public Task<IAccount> SignInFromFacebookAsync(string accessToken, CancellationToken token)
        {
            throw new NotSupportedException("The account service is disabled");
        }

        public Task<IAccount> SignInFromHereAsync(string email, string password, CancellationToken token)
        {
            throw new NotSupportedException("The account service is disabled");
        }

        public Task UpdateAccountInformationAsync(bool marketingEnabled, CancellationToken token)
        {
            throw new NotSupportedException("The account service is disabled");
        }

        public Task AcceptTermsAsync(string termsReacceptanceToken, CancellationToken token)
        {
            throw new NotSupportedException("The account service is disabled");
        }

        public Task RequestPasswordResetAsync(string email, CancellationToken token)
        {
            throw new NotSupportedException("The account service is disabled");
        }

        public void Dispose()
        {
        }
    }
}

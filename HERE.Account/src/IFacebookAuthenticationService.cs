/*
 * Runs a Facebook sign-in for a given flow stage and yields a string, cancellable by token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace HERE.Account
{
    public interface IFacebookAuthenticationService
    {
        Task<string> SignInAsync(AuthenticationState state, CancellationToken token);
    }
}

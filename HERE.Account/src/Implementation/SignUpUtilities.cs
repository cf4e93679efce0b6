using HERE.Account.Exceptions;
using HERE.Account.ViewModels;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace HERE.Account.Implementation
{
  /// <summary>
  /// Shared helper for sign-in and sign-up flows that may first need the terms accepted again.
  /// </summary>
  public static class SignUpUtilities
  {
    /// <summary>
    /// Call it when needed to login a singup a user, Also Attempts to reaccept Terms and SignUp again i fit throws with the token
    /// </summary>
    /// <param name="loginAction"></param>
    /// <param name="accountService"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    public static async Task ReacceptTermsIfNeededAsync(Func<Task> loginAction, IAccountService accountService, CancellationToken token)
    {
      string termsToken = null;
      try
      {
        // A TermsAcceptanceRequiredException is caught here; any other exception goes straight to
        // the caller.
        await loginAction();
      }
      catch (TermsAcceptanceRequiredException e)
      {
        termsToken = e.Token;
      }

      // Stays null when the login worked the first time, so the action is not run twice.
      if (termsToken != null)
      {
        //currently the Windows pages order requires us to sign the user up. So attempt it
        await accountService.AcceptTermsAsync(termsToken, token);

        // The action is retried only once; if it fails again, the exception goes to the caller.
        await loginAction();
      }
    }
  }
}

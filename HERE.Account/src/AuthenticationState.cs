/*
 * Stages of the account flow; None comes first and is the default value.
 */
namespace HERE.Account
{
    public enum AuthenticationState
    {
        None,
        SignIn,
        SignUp,
        FTU,
        Activating,
        SignedOut
    }
}

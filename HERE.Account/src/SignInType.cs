/*
 * Sign-in kinds; NonSilent is an alias with Normal's value, so the two compare equal.
 */
namespace HERE.Account
{
    public enum SignInType
    {
        Normal,
        Silent,
        NonSilent = Normal
    }
}

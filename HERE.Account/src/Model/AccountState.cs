/*
 * Account states with explicit values 1 to 4, so no member equals the default 0.
 */
namespace HERE.Account.Model
{
    enum AccountState
    {
        Deleted = 1,
        Disabled = 2,
        Locked = 3,
        Enabled = 4
    }
}

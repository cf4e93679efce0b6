/*
 * Predicate that returns true or false for a given account page.
 */
using HERE.Account.Common;

namespace HERE.Account.Common
{
    public delegate bool PageNavigationFilter(AccountPages page);
}

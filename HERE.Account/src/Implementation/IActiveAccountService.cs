/*
 * Exposes the signed-in account and an event raised with the account when it changes.
 */
using System;

namespace HERE.Account.Implementation
{
    interface IActiveAccountService
    {
        IAccount SignedInAccount { get; }

        event EventHandler<IAccount> AccountChanged;
    }
}

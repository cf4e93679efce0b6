/*
 * Read-only view of the signed-in user: profile details, country, identifiers, token and whether a
 * new sign-in is required.
 */
using System;

namespace HERE.Account
{
    public interface IAccount
    {
        string Email { get; }
        string FirstName { get; }
        string LastName { get; }
        Uri PhotoUri { get; }
        string UserCountry { get; }
        string UserId { get; }
        string Token { get; }
        bool IsNewSignInRequired { get; }
    }
}

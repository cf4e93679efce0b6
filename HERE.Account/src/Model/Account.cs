/*
 * Plain implementation of IAccount holding email, names, photo URI, country, user ID, a token and
 * whether a new sign-in is required.
 */
using System;

namespace HERE.Account.Model
{
    internal class Account : IAccount
    {
        public string Email { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public Uri PhotoUri { get; set; }

        public string UserCountry { get; set; }

        public string UserId { get; set; }

        public string Token { get; set; }

        public bool IsNewSignInRequired { get; set; }
    }
}

using System;
using HERE.Account.Exceptions;
using HERE.Account.Model;
using HERE.Common;
using System.Threading.Tasks;

namespace HERE.Account.Implementation
{
    /// <summary>
    /// Internal AccountVaultService class that provides apis to store and retrieve 
    /// Account related information in native vault
    /// </summary>
    internal class AccountVaultService : IAccountVaultService
    {
        /// <summary>
        /// These key strings are what is stored on the device. Renaming one makes previously stored
        /// values unreadable after an update.
        /// </summary>
        private const string VaultKeyAccessToken = "access_token";
        private const string VaultKeyRefreshToken = "refresh_token";
        private const string VaultKeyMigrationState = "migration_state";
        private const string VaultKeyFirstName = "first_name";
        private const string VaultKeyLastName = "last_name";
        private const string VaultKeyUserId = "user_id";
        private const string VaultKeyEmail = "email";
        private const string VaultKeyPhotoUri = "photo_uri";
        private const string VaultKeyUserCountry = "user_country";
        private const string VaultKeyIsNewSignInRequired = "is_new_sign_in_required";
        private const string VaultKeyAccessTokenCreated = "access_token_created";
        private const string VaultKeyIsFirstSilentSignInTokenExpiration = "is_first_silent_sign_in_token_expiration";
        private const string VaultKeyIsMigrationUnavailable = "is_migration_unavailable";

        private readonly IVaultService _vaultService;

        /// <summary>
        /// Getting current access token creation time
        /// </summary>
        public long? AccessTokenCreated
        {
            get
            {
                long created;
                // A missing or non-numeric value gives null, not 0.
                return long.TryParse(_vaultService.Retrieve(VaultKeyAccessTokenCreated), out created)
                    ? created as long? : null;
            }
        }

        /// <summary>
        /// Getting current access token
        /// </summary>
        public string AccessToken => _vaultService.Retrieve(VaultKeyAccessToken);

        /// <summary>
        /// Getting current refresh token
        /// </summary>
        public string RefreshToken => _vaultService.Retrieve(VaultKeyRefreshToken);

        public bool IsIncompleteMigrationState
        {
            get
            {
                var state = _vaultService.Retrieve(VaultKeyMigrationState);
                switch (state)
                {
                    // Null counts as incomplete, so a vault with no migration state, including one
                    // wiped by ClearAccountData, reports true. Only "AllCompleted" or any other
                    // unlisted value gives false.
                    case null:
                    case "InProgress":
                    case "Successful":
                    case "SucceededAndFullySynced":
                        return true;
                    // once the A->A' migration is completely done the state will be set to AllCompleted
                    default:
                        return false;
                }
            }
        }

        public void RemoveMigrationState()
        {
            // Writes a terminal value instead of removing the key, because a removed key reads
            // back as null, which counts as incomplete.
            SetToVault(VaultKeyMigrationState, "AllCompleted");
            FlushVault();
        }

        /// <summary>
        /// Account associated with the current access token.
        /// </summary>
        public HERE.Account.Model.Account Account => GetAccountFromVault();

        /// <summary>
        /// Contructor of this class initializing internal service impl
        /// </summary>
        public AccountVaultService(IVaultService vaultService)
        {
            _vaultService = vaultService;
        }

        /// <summary>
        /// Clears account related data from vault
        /// It should clear data no matter unsuccessful or successful
        /// </summary>
        public void ClearAccountData()
        {
            // Passing null removes each key. The three token keys and the account keys are all
            // cleared before a single flush at the end.
            SetTokensToVault(null, null, null);        // Clear token
            SetAccountToVault(null);                    // Clear current account
            // True is stored as an absent key, so this resets the flag to its default.
            SetIsFirstSilentSignInTokenExpirationToVault(true);
            // After this, IsIncompleteMigrationState reads true again.
            SetToVault(VaultKeyMigrationState, null);     // also, clear migration state
            FlushVault();
        }

        public void ClearAccessTokenCreatedTime()
        {
            try
            {
                SetToVault(VaultKeyAccessTokenCreated, null);
                FlushVault();
            }
            catch (Exception e)
            {
                // Wraps any vault failure so callers only need to handle AccountException.
                throw new AccountException("Could not clear access token created time in vault", e);
            }
        }

        /// <summary>
        /// Updates given parameters to native vault
        /// </summary>
        /// <param name="accessToken">access token</param>
        /// <param name="refreshToken">refresh token</param>
        /// <param name="accessTokenCreated">access token created</param>
        public void SetTokens(string accessToken, string refreshToken, long? accessTokenCreated)
        {
            SetTokensToVault(accessToken, refreshToken, accessTokenCreated);
            FlushVault();
        }

        /// <summary>
        /// Updates given parameters to native vault
        /// </summary>
        /// <param name="account">data to be written to vault</param>
        public void SetAccount(HERE.Account.Model.Account account)
        {
            SetAccountToVault(account);
            FlushVault();
        }

        /// <summary>
        /// Force make the vault file for any data available for later read, as the case only needed during
        /// terms updated before we call silent sign in (like before migration).
        /// </summary>
        /// <returns></returns>
        public Task ForceUpdateVaultAsync()
        {
            return _vaultService.UpdateVaultAsync();
        }

        /// <summary>
        /// Does not flush. SetTokens and ClearAccountData flush once after their writes. The
        /// creation time is kept as a decimal string (for example, 1500 is stored as "1500") and
        /// read back with long.TryParse.
        /// </summary>
        private void SetTokensToVault(string accessToken, string refreshToken, long? accessTokenCreated)
        {
            try
            {
                SetToVault(VaultKeyAccessToken, accessToken);
                SetToVault(VaultKeyRefreshToken, refreshToken);
                SetToVault(VaultKeyAccessTokenCreated, accessTokenCreated.HasValue ? accessTokenCreated.ToString() : null);
            }
            catch (Exception e)
            {
                throw new AccountException("Could not write tokens to vault", e);
            }
        }

        /// <summary>
        /// Does not flush. Null fields are stored as empty strings, so they later read back as ""
        /// rather than null. A null account removes every profile key.
        /// </summary>
        private void SetAccountToVault(HERE.Account.Model.Account account)
        {
            if (account != null)
            {
                try
                {
                    _vaultService.Add(VaultKeyFirstName, account.FirstName ?? string.Empty);
                    _vaultService.Add(VaultKeyLastName, account.LastName ?? string.Empty);
                    _vaultService.Add(VaultKeyEmail, account.Email ?? string.Empty);
                    _vaultService.Add(VaultKeyPhotoUri, account.PhotoUri != null ? account.PhotoUri.ToString() : string.Empty);
                    _vaultService.Add(VaultKeyUserId, account.UserId ?? string.Empty);
                    _vaultService.Add(VaultKeyUserCountry, account.UserCountry ?? string.Empty);
                    // bool.ToString gives "True" or "False", which bool.TryParse in
                    // GetAccountFromVault reads back.
                    _vaultService.Add(VaultKeyIsNewSignInRequired, account.IsNewSignInRequired.ToString());
                }
                catch (Exception e)
                {
                    throw new AccountException("Could not add account data to vault, account.FirstName: " + account.FirstName + ", account.LastName: " + account.LastName + ", account.Email: " + account.Email + ", account.PhotoUri: " + account.PhotoUri +
                                                                              ", account.UserId: " + account.UserId + ", account.UserCountry" + account.UserCountry + ", account.IsNewSignInRequired: " + account.IsNewSignInRequired, e);
                }
            }
            else
            {
                try
                {
                    _vaultService.Remove(VaultKeyFirstName);
                    _vaultService.Remove(VaultKeyLastName);
                    _vaultService.Remove(VaultKeyEmail);
                    _vaultService.Remove(VaultKeyPhotoUri);
                    _vaultService.Remove(VaultKeyUserId);
                    _vaultService.Remove(VaultKeyUserCountry);
                    _vaultService.Remove(VaultKeyIsNewSignInRequired);
                }
                catch (Exception e)
                {
                    throw new AccountException("Could not remove account data from vault", e);
                }
            }
        }

        private HERE.Account.Model.Account GetAccountFromVault()
        {
            var token = AccessToken;
            var userId = _vaultService.Retrieve(VaultKeyUserId);
            // Both the user id and the access token must be non-empty. Clearing only the tokens
            // therefore makes Account null, even while the profile keys remain.
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(token))
            {
                return null;
            }
            bool isNewSignInRequired;
            var newSignInRequiredString = _vaultService.Retrieve(VaultKeyIsNewSignInRequired);
            // A missing or unparsable value defaults to false.
            if (null == newSignInRequiredString || !bool.TryParse(newSignInRequiredString, out isNewSignInRequired))
            {
                isNewSignInRequired = false;
            }

            return new HERE.Account.Model.Account
            {
                FirstName = _vaultService.Retrieve(VaultKeyFirstName),
                LastName = _vaultService.Retrieve(VaultKeyLastName),
                Email = _vaultService.Retrieve(VaultKeyEmail),
                UserId = userId,
                UserCountry = _vaultService.Retrieve(VaultKeyUserCountry),
                Token = token,
                PhotoUri = _vaultService.Retrieve(VaultKeyPhotoUri).ToUri(),
                IsNewSignInRequired = isNewSignInRequired
            };
        }

        /// <summary>
        /// property indicating if the next failed silent sign-in refresh token error is the first one 
        /// after installing the app, or after being deleted by the user in iOS settings
        /// is used in ios only, android gets it from account manager password
        /// </summary>
        public bool IsFirstSilentSignInTokenExpiration 
        {
            get
            {
                var storedAsString = _vaultService.Retrieve(VaultKeyIsFirstSilentSignInTokenExpiration);
                bool storedValue;
                // A missing or unparsable value means true. This pairs with
                // SetIsFirstSilentSignInTokenExpirationToVault, which stores true by removing the
                // key.
                return bool.TryParse(storedAsString, out storedValue) ? storedValue : true;
            }
        }

        /// <summary>
        /// property indicating if the next failed silent sign-in refresh token error is the first one 
        /// after installing the app, or after being deleted by the user in iOS settings
        /// is used in ios only, android gets it from account manager password
        /// </summary>
        public void SetIsFirstSilentSignInTokenExpiration(bool value)
        {
            SetIsFirstSilentSignInTokenExpirationToVault(value);
            FlushVault();
        }

        public bool IsMigrationUnavailable
        {
            get
            {
                var retrievedValue = _vaultService.Retrieve(VaultKeyIsMigrationUnavailable);
                bool value;
                // A missing or unparsable value means false, which matches removing the key when
                // setting false.
                return bool.TryParse(retrievedValue, out value) ? value : false;
            }
        }

        public void SetIsMigrationUnavailable(bool value)
        {
            if (!value)
            {
                _vaultService.Remove(VaultKeyIsMigrationUnavailable);
            }
            else
            {
                _vaultService.Add(VaultKeyIsMigrationUnavailable, value.ToString());
            }
            FlushVault();
        }

        /// <summary>
        /// property indicating if the next failed silent sign-in refresh token error is the first one 
        /// after installing the app, or after being deleted by the user in iOS settings
        /// is used in ios only, android gets it from account manager password
        /// </summary>
        public void SetIsFirstSilentSignInTokenExpirationToVault(bool value)
        {
            // Only false is stored explicitly; true is the absence of the key. This helper does
            // not flush, but SetIsFirstSilentSignInTokenExpiration does.
            if (value)
            {
                _vaultService.Remove(VaultKeyIsFirstSilentSignInTokenExpiration);
            }
            else
            {
                _vaultService.Add(VaultKeyIsFirstSilentSignInTokenExpiration, value.ToString());
            }
        }

        /// <summary>
        /// Null removes the key instead of storing a null value, so it reads back through Retrieve
        /// like a key that was never set.
        /// </summary>
        private void SetToVault(string resource, string value)
        {
            if (null == value)
            {
                _vaultService.Remove(resource);
            }
            else
            {
                _vaultService.Add(resource, value);
            }
        }

        /// <summary>
        /// Every public mutator calls this once after its writes. The private ...ToVault helpers
        /// leave flushing to their caller.
        /// </summary>
        private void FlushVault()
        {
            _vaultService.Flush();
        }
    }
}

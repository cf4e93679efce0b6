/*
 * Stored account data: the account, access and refresh tokens with the access token's optional
 * creation time, and migration and first-expiration flags, each with a setter, plus calls to force
 * a vault update and to clear the account data or the token time.
 */
using System.Threading.Tasks;
using HERE.Account.Model;

namespace HERE.Account.Implementation
{
    interface IAccountVaultService
    {
        Account.Model.Account Account { get; }
        long? AccessTokenCreated { get; }
        string AccessToken { get; }
        string RefreshToken { get; }
        bool IsFirstSilentSignInTokenExpiration { get; }
        bool IsMigrationUnavailable { get; }
        bool IsIncompleteMigrationState { get; }

        void SetTokens(string accessToken, string refreshToken, long? accessTokenCreated);
        void SetAccount(Account.Model.Account account);
        void RemoveMigrationState();

        void SetIsFirstSilentSignInTokenExpiration(bool value);
        void SetIsMigrationUnavailable(bool value);

        Task ForceUpdateVaultAsync();
        void ClearAccountData();
        void ClearAccessTokenCreatedTime();
    }
}

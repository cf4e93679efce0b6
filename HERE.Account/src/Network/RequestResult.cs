/*
 * Declares the outcome enumerations for account network requests: a public status set where
 * Updated shares Successful's value, and an internal set of explicitly numbered error codes
 * grouped by account feature.
 */
namespace HERE.Account.Network
{
    using System.Diagnostics.CodeAnalysis;
    using Common.Utils.Logging;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

#pragma warning disable 1591
    public enum RequestStatus
    {
        /// <summary>
        /// As the first member without an initializer, Successful is 0, which is also the default
        /// of any unassigned RequestStatus.
        /// </summary>
        Successful,
        Created,
        /// <summary>
        /// Updated equals Successful (0), so the two compare equal and converting 0 to a name may
        /// yield either; Created stays 1.
        /// </summary>
        Updated = Successful
    }

    /// <summary>
    /// Has no access modifier, so it is internal; every member has an explicit, distinct value, so
    /// reordering members keeps their numbers.
    /// </summary>
    enum RequestErrorType
    {
        //Account Creation
        FieldValueInvalid = 400200,
        //Account Tokens
        InvalidClientCredientals = 401300,
        InvalidUserCredientals = 401400,
        AccountLockedDueToFailedLogins = 401410,
        MandatoryTermsReacceptanceRequired = 412001,
        OptionalTermsReacceptanceRequired = 412002,
        AccountAlreadyExists = 409100,
        RefreshTokenExpired = 401700,
        //About Me
        InvalidAccessToken = 400601,
        UserNotFound = 401600,
        //Facebook
        FacebookDidNotReturnEmail = 400800,
        FacebookException = 400300,
        FacebookNoEmailPermission = 401304,
        FacebookNoPublicProfilePermission = 401305,
        TokenExpired = 400600,
        //Date of Birth Validation
        InvalidDateFormat = 400210,
        MinimumAgeIsNotMet = 400211,
        DateIsInFuture = 400212,
        DateIsNotInValidRange = 400213,
        UserAccountDisabled = 401500,
        UserAccountDeleted = 404010,
        UserAccountNotFound = 404000,
        AccessTokenPairedWithDifferentRefreshToken = 401100,
        RefreshTokenAssignedToDifferentClientId = 401101,
        AccessTokenBelongsToDifferentRealm = 401503
    }
#pragma warning restore 1591
}

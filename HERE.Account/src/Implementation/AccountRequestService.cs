/*
 * Maps failed account-service responses to typed exceptions and fills the shared fields of
 * outgoing requests. The constructor stores the client credentials and country code. It wraps the
 * analytics service in a logger when one is given, builds a lookup from server field names to
 * field types, and picks the endpoint from the global environment type. Request builders call the
 * two Set methods to put credentials, language and country onto requests. HandleRequestErrorAsync
 * logs the failure, checks the server error code, then the HTTP status category, and always ends
 * by throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using HERE.Account.Analytics;
using HERE.Account.Common;
using HERE.Account.Exceptions;
using HERE.Account.Model;
using HERE.Account.Network;
using HERE.Analytics;
using HERE.Common;

namespace HERE.Account.Implementation
{
    // IAccountRequestService implementation handling http requests to the account service
    internal class AccountRequestService : IAccountRequestService
    {
        private readonly IAccountService _accountService;
        private readonly IAccountVaultService _accountVaultService;
        private readonly AnalyticsLogger _analyticsLogger;
        private readonly bool _automaticTokenRefresh;
        /// <summary>
        /// Case-sensitive map from server error field names to field types; names missing from it
        /// become FieldType.Unknown in HandleInvalidFieldError.
        /// </summary>
        private readonly Dictionary<string, InvalidValueField.FieldType> _fieldNameToType;
        private readonly string _clientId;
        private readonly string _clientSecret;
        private readonly string _userCountryCode;
        public const string AuthorizationScheme = "Bearer";

        public string EndpointUri { get; private set; }

        public AccountRequestService(string clientId, string clientSecret, string userCountryCode,
            bool automaticTokenRefresh, IAccountService accountService, IAccountVaultService accountVaultService, IAnalyticsService analyticsService)
        {
            _clientId = clientId;
            _clientSecret = clientSecret;
            _userCountryCode= userCountryCode;

            _automaticTokenRefresh = automaticTokenRefresh;
            _accountService = accountService;
            _accountVaultService = accountVaultService;

            // Analytics is optional; with no service the logger stays null and LogRequestError
            // skips logging.
            if (analyticsService != null)
            {
                _analyticsLogger = new AnalyticsLogger(analyticsService, null)
                {
                    CurrentPage = "AnalyticsRequest"
                };
            }
            else
            {
                _analyticsLogger = null;
            }

            _fieldNameToType = new Dictionary<string, InvalidValueField.FieldType>
            {
                {"", InvalidValueField.FieldType.None},
                {"firstname", InvalidValueField.FieldType.FirstName},
                {"lastname", InvalidValueField.FieldType.LastName},
                {"password", InvalidValueField.FieldType.Password},
                {"email", InvalidValueField.FieldType.Email},
                {"dob", InvalidValueField.FieldType.DateOfBirth}
            };
			
			// The endpoint comes from the static AppEnvironment.Type, not from any constructor
			// argument. Release and Production both use the production server, and any other type
			// makes construction throw, so no instance exists without an endpoint.
			switch (AppEnvironment.Type)
            {
                case EnvironmentType.Staging:
                    EndpointUri = Configuration.HOAServerStaging;
                    break;
                case EnvironmentType.Release:
                    EndpointUri = Configuration.HOAServerProduction;
                    break;
                case EnvironmentType.Production:
                    EndpointUri = Configuration.HOAServerProduction;
                    break;
                
                default:
                    throw new Exception("no endpoint for environment type: " + AppEnvironment.Type);
            }
        }

        /// <summary>
        /// Puts the client credentials onto any request derived from BaseRequest and touches no
        /// other field.
        /// </summary>
        public void SetBaseRequestFields(BaseRequest request)
        {
            request.ClientId = _clientId;
            request.ClientSecret = _clientSecret;
        }

        /// <summary>
        /// Fills language and country for sign-in and registration requests. The language is read
        /// from CultureInfo.CurrentCulture at call time, so it follows the culture of that moment,
        /// not the one in force when the service was built. Client credentials still need
        /// SetBaseRequestFields.
        /// </summary>
        public void SetBaseSignInOrRegisterRequestFields(BaseSignInOrRegisterRequest request)
        {
            request.Language = LanguageUtils.GetTwoLetterISOLanguageName(CultureInfo.CurrentCulture);
            request.CountryCode = _userCountryCode;
        }

        /// <summary>
        /// Never returns normally, because every branch throws. The error is logged first, so
        /// analytics sees it even though it is rethrown as a different exception.
        /// </summary>
        public void HandleRequestErrorAsync(RequestException<RequestErrorResponse> exception,
            CancellationToken cancellationToken)
        {
            LogRequestError(exception);

            var error = exception.Response;
            // Handle individual error types
            switch (error.ErrorType)
            {
                // Every handler called in this switch throws, so a matched code ends the method;
                // codes with no case here fall through to the status-code switch below.
                case RequestErrorType.InvalidAccessToken:
                case RequestErrorType.TokenExpired:
                    HandleSignInExpiredAsync(cancellationToken);
                    break;
                case RequestErrorType.UserAccountDisabled:
                case RequestErrorType.UserAccountNotFound:
                case RequestErrorType.UserAccountDeleted:
                    throw new AccountDisabledException();
                case RequestErrorType.InvalidClientCredientals:
                    throw new AccountException("invalid ClientId and/or CliendSecret");
                case RequestErrorType.FieldValueInvalid:
                    HandleInvalidFieldError(error);
                    break;
                case RequestErrorType.RefreshTokenAssignedToDifferentClientId:
                case RequestErrorType.AccessTokenBelongsToDifferentRealm:
                case RequestErrorType.AccessTokenPairedWithDifferentRefreshToken:
                case RequestErrorType.RefreshTokenExpired:
                    throw new RefreshTokenExpiredException();
                case RequestErrorType.MandatoryTermsReacceptanceRequired:
                    HandleTermsReacceptanceRequired(error);
                    break;
                case RequestErrorType.OptionalTermsReacceptanceRequired:
                    HandleTermsReacceptanceRequired(error, true);
                    break;
            }

            // Handle category of HTTP status code
            switch ((RequestErrorCategory)exception.StatusCode)
            {
                // The status code is cast to RequestErrorCategory, so only codes equal to a member
                // of that enum match; a terms status takes the mandatory path because isOptional
                // stays false.
                case RequestErrorCategory.TermsReacceptanceRequired:
                    HandleTermsReacceptanceRequired(error);
                    break;

                case RequestErrorCategory.AuthenticationError:
                    throw new RefreshTokenExpiredException();
            }

            // Reached when neither the error code nor the status category matched; the original
            // exception is kept as the inner exception.
            throw new AccountException("internal error", exception);
        }

        /// <summary>
        /// Sends the request URI, status code, server error code and stack trace as one analytics
        /// event, and does nothing when no logger exists.
        /// </summary>
        private void LogRequestError(RequestException<RequestErrorResponse> exception)
        {
            if(_analyticsLogger != null)
            {
                _analyticsLogger.LogEvent(AnalyticsEventConstants.AnalyticsLoggerEvent.HEREMapsRequestError,
                    exception.RequestUri, (int)exception.StatusCode, (int)exception.Response.ErrorType, exception.StackTrace);
            }
        }


        /// <summary>
        /// Clears the stored access-token creation time before throwing, so the vault no longer
        /// holds it once the caller sees the exception. The thrown exception carries CanRetry =
        /// false, unlike the other RefreshTokenExpiredException throws here, which leave it at its
        /// default.
        /// </summary>
        public void HandleSignInExpiredAsync(CancellationToken cancellationToken)
        {
            _accountVaultService.ClearAccessTokenCreatedTime();
            throw new RefreshTokenExpiredException
            {
                CanRetry = false
            };
        }

        /// <summary>
        /// Turns each server field error into an InvalidValueField at the same index and throws
        /// them together as one InvalidValueException. An empty ErrorFields list still throws, with
        /// an empty array. An embargoed country code or an unknown field code on any entry throws
        /// its own exception at once, and the remaining entries are dropped.
        /// </summary>
        private void HandleInvalidFieldError(RequestErrorResponse error)
        {
            var fields = new InvalidValueField[error.ErrorFields.Count];
            for (var i = 0; i < error.ErrorFields.Count; i++)
            {
                var errorField = error.ErrorFields[i];

                // Set error type
                InvalidValueField.ErrorType errorType;
                switch (errorField.ErrorType)
                {
                    case FieldErrorType.MissingFieldValue:
                    case FieldErrorType.FieldValueCannotBeEmpty:
                        errorType = InvalidValueField.ErrorType.ValueMissing;
                        break;

                    case FieldErrorType.FieldValueInvalid:
                    case FieldErrorType.InvalidDateOfBirth:
                    case FieldErrorType.DateOfBirthNotInRange:
                    case FieldErrorType.PasswordInvalid:
                    case FieldErrorType.EmailInvalid:
                        errorType = InvalidValueField.ErrorType.InvalidValue;
                        break;

                    case FieldErrorType.ValueBlacklisted:
                        errorType = InvalidValueField.ErrorType.ValueBlacklisted;
                        break;

                    case FieldErrorType.ValueTooShort:
                        errorType = InvalidValueField.ErrorType.ValueTooShort;
                        break;

                    case FieldErrorType.DateOfBirthInFuture:
                        errorType = InvalidValueField.ErrorType.DateIsInFuture;
                        break;

                    case FieldErrorType.DateOfBirthNotMeetingRequirements:
                        errorType = InvalidValueField.ErrorType.DayOfBirthUnderage;
                        break;

                    case FieldErrorType.PasswordCannotEqualEmail:
                        errorType = InvalidValueField.ErrorType.PasswordSameAsEmail;
                        break;

                    case FieldErrorType.EmbargoedCountryCode:
                        throw new EmbargoedCountryException();

                    default:
                        throw new AccountException("unknown field error code: " + errorField.ErrorType);
                }

                InvalidValueField.FieldType fieldType;
                // The lookup is case-sensitive, so "firstname" maps to FirstName while "FirstName"
                // becomes Unknown.
                if (!_fieldNameToType.TryGetValue(errorField.FieldName, out fieldType))
                {
                    fieldType = InvalidValueField.FieldType.Unknown;
                }

                // A password-equals-email error is always reported against the password field,
                // whatever name the server gave. For example, name "email" with code
                // PasswordCannotEqualEmail yields Type Password and Error PasswordSameAsEmail.
                if (errorType == InvalidValueField.ErrorType.PasswordSameAsEmail)
                {
                    fieldType = InvalidValueField.FieldType.Password;
                }
                fields[i] = new InvalidValueField
                {
                    Type = fieldType,
                    Error = errorType
                };
            }

            throw new InvalidValueException
            {
                InvalidValueFields = fields
            };
        }

        /// <summary>
        /// Copies the reacceptance token and the four terms and privacy URIs from the error into
        /// the exception; isOptional is true only for the optional-terms error code.
        /// </summary>
        private static void HandleTermsReacceptanceRequired(RequestErrorResponse error, bool isOptional = false)
        {
            var ex = new TermsAcceptanceRequiredException
            {
                IsOptional = isOptional,
                Token = error.TermsReacceptanceToken,
                TermsOfServiceUri = error.Uris.TermsOfService,
                PrivacyPolicyUri = error.Uris.PrivacyPolicy,
                TermsOfServiceJsonUri = error.Uris.TermsOfServiceJson,
                PrivacyPolicyJsonUri = error.Uris.PrivacyPolicyJson
            };
            throw ex;
        }
    }
}

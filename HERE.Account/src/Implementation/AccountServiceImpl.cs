namespace HERE.Account.Implementation
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using Common;

    using Exceptions;

    using HERE.Account.Model;
    using Model = HERE.Account.Model;

    using HERE.Common;

    using Network;

    using Analytics;
    using HERE.Analytics;

    /// <summary>
    /// The service that handles accounts
    /// </summary>
    class AccountServiceImpl : IAccountService, IDisposable, IActiveAccountService
    {
        private const string GrantTypePassword = "password";
        private const string GrantTypeFacebook = "facebook";
        private const string GrantTypeRefreshToken = "refresh_token";

        /// <summary>
        /// Tokens younger than this are reused without refresh, and timed refreshes are never
        /// scheduled further apart than this.
        /// </summary>
        private const int InternalTokenTimeoutH = 12;

        private readonly TimeSpan MaxTokenRefreshInterval = TimeSpan.FromHours(InternalTokenTimeoutH);

        // lock to safely access _activeAccount
        private readonly object _activeAccountLock = new object();

        // The service used to send Json requests
        private readonly IJsonRequestHandler _jsonRequestHandler;

        // Responsible for holding onto the state of the vault, and providing access to vault information
        private readonly IAccountVaultService _accountVaultService;

        // Responsible for forming request objects and setting correct base request tokens and other information
        private readonly IAccountRequestService _requestService;

        // Facebook photo parameters
        private readonly int _preferredPhotoHeight;
        private readonly int _preferredPhotoWidth;

        // Determines how much earlier the token refresh sign in should be started
        private readonly TimeSpan _startTokenRefreshEarlyBy;

        // Determines whether the token should be timed-refreshed
        private readonly bool _timedTokenRefresh;
        /// <summary>
        /// This lower bound keeps a short or already-elapsed expiry from causing a tight refresh
        /// loop.
        /// </summary>
        private readonly TimeSpan _minimumIntervalBetweenTokenRefreshes = TimeSpan.FromMinutes(10);
        /// <summary>
        /// Each executor keeps at most one owned task. Starting a new one cancels the previous one.
        /// </summary>
        private readonly LatestWinsTaskExecutor _timedTokenRefreshExecutor = new LatestWinsTaskExecutor();
        private readonly LatestWinsTaskExecutor _scbeSyncExecutor = new LatestWinsTaskExecutor();
        private SynchronizationContext _runScbeInContext;
        private IScbeService _scbeService;
        /// <summary>
        /// This is the wait between sync retries after a cancellation-type failure.
        /// </summary>
        private static readonly TimeSpan ScbeSyncRetryDelay = TimeSpan.FromSeconds(60); 
        private volatile bool _disposed;

        // Defines whether Account functionality is supported or not.   
        private readonly bool _isUnsupportedRegion;

        // If the service is available, a reference to the account that is active
        private Model.Account _activeAccount;

        /// <summary>
        /// Raised whenever the active account has changed
        /// </summary>
        public event EventHandler<IAccount> AccountChanged;

        /// <summary>
        /// Raised whenever the active account completes sign in
        /// </summary>
        public event EventHandler<SignInType> SignedIn;

        /// <summary>
        /// Raised whenever an exception is thrown in background operations
        /// </summary>
        public event ExceptionHandler BackgroundExceptionHandler;

        /// <summary>
        /// Raised whenever account terms have changed
        /// </summary>
        public event EventHandler<TermsAcceptanceRequiredException> TermsChanged;

        public bool IsUnsupportedRegion
        {
            get { return _isUnsupportedRegion; }
        }

        public IAccount SignedInAccount
        {
            get { return ActiveAccount; }
        }

        /// <summary>
        /// Gets an active account which provides access to its properties and authentication token
        /// </summary>
        private Model.Account ActiveAccount
        {
            get
            {
                lock (_activeAccountLock)
                {
                    return _activeAccount;
                }
            }

            set
            {
                lock (_activeAccountLock)
                {
                    _activeAccount = value;
                    // The vault is updated inside the same lock, so the memory and the vault never
                    // disagree to a concurrent reader of this property.
                    _accountVaultService.SetAccount(value);
                }
            }
        }

        public bool IsSignedInWithValidToken
        {
            get
            {
                lock (_activeAccountLock)
                {
                    return _activeAccount != null && !_activeAccount.IsNewSignInRequired;
                }
            }
        }

        public Task ResumeAsync()
        {
            return _accountVaultService.ForceUpdateVaultAsync();
        }

        public AccountServiceImpl(AccountConfiguration config, IVaultService vaultService, IScbeService scbeService, IAnalyticsService analyticsService, SynchronizationContext runScbeInContext)
            : this(config.ClientId, config.ClientSecret, config.UserCountryCode, config.PreferredPhotoWidth, config.PreferredPhotoHeight,
                   config.AutomaticAccessTokenRefresh, config.TimedAccessTokenRefresh, config.StartTokenRefreshEarlyBy, config.IsChinaVariant,
                   config.LogRequestErrorsToAnalytics, vaultService, scbeService, analyticsService, runScbeInContext,
                   new RetryingJsonRequestHandler(new HttpJsonRequestHandler(config.RequestTimeout), config.RetryCount, config.RetryDelay, config.RetryDelayGradualMultiplier))
        { }

        public AccountServiceImpl(string clientId, string clientSecret, string userCountryCode, int preferredPhotoWidth, int preferredPhotoHeight,
                                  bool automaticTokenRefresh, bool timedTokenRefresh, TimeSpan startTokenRefreshEarlyBy, bool isChinaVariant, bool logRequestErrorsToAnalytics,
                                  IVaultService vaultService, IScbeService scbeService, IAnalyticsService analyticsService, SynchronizationContext runScbeInContext,
                                  IJsonRequestHandler jsonRequestHandler)
        {
            _accountVaultService = new AccountVaultService(vaultService);
            // Analytics get request errors only when logging is enabled. Passing this lets the
            // request service call back into the active-account interface.
            _requestService = new AccountRequestService(clientId, clientSecret, userCountryCode, automaticTokenRefresh, this, _accountVaultService, logRequestErrorsToAnalytics ? analyticsService : null);
            _jsonRequestHandler = jsonRequestHandler;

            _preferredPhotoWidth = preferredPhotoWidth;
            _preferredPhotoHeight = preferredPhotoHeight;

            _timedTokenRefresh = timedTokenRefresh;
            _startTokenRefreshEarlyBy = startTokenRefreshEarlyBy;

            _isUnsupportedRegion = isChinaVariant;
            _runScbeInContext = runScbeInContext;
            _scbeService = scbeService;

            PostConstruct();
        }

        /// <summary>
        /// For testing
        /// </summary>
        internal AccountServiceImpl(int preferredPhotoWidth, int preferredPhotoHeight, bool timedTokenRefresh, TimeSpan startTokenRefreshEarlyBy, 
                                    bool isChinaVariant, IAccountVaultService accountVaultService, IAccountRequestService accountRequestService,
                                    IJsonRequestHandler jsonRequestHandler)
        {
            _accountVaultService = accountVaultService;
            _requestService = accountRequestService;
            _jsonRequestHandler = jsonRequestHandler;

            _preferredPhotoWidth = preferredPhotoWidth;
            _preferredPhotoHeight = preferredPhotoHeight;

            _timedTokenRefresh = timedTokenRefresh;
            _startTokenRefreshEarlyBy = startTokenRefreshEarlyBy;

            _isUnsupportedRegion = isChinaVariant;

            PostConstruct();
        }

        private void PostConstruct()
        {
            // Load active account
            if (!_isUnsupportedRegion)
            {
                _activeAccount = _accountVaultService.Account;
            }
        }

        /// <summary>
        /// Shuts down the service
        /// </summary>
        public void Dispose()
        {
            // The flag is set before cancelling, so a sign-in that completes concurrently will not
            // start a new timer.
            _disposed = true;
            CancelCurrentTokenTimedRefresh();
        }

        /// <summary>
        /// Begins creating an account
        /// </summary>
        public async Task CreateAccountAsync(string email, string firstName, string lastName, DateTime dayOfBirth, string password, CancellationToken token)
        {
            CheckRegionSupport();

            var requestObject = new CreateAccountRequest
                                    {
                                        Email = email,
                                        Password = password,
                                        DayOfBirth = dayOfBirth,
                                        FirstName = firstName,
                                        LastName = lastName
                                    };

            _requestService.SetBaseRequestFields(requestObject);
            _requestService.SetBaseSignInOrRegisterRequestFields(requestObject);

            try
            {
                await _jsonRequestHandler.RequestAsync<CreateAccountResponse, RequestErrorResponse>(
                    _requestService.EndpointUri + Configuration.CreateAccountPath,
                    JsonRequestType.SendAndRetrieve,
                    requestObject,
                    requestStatus: RequestStatus.Created,
                    cancellationToken: token);
            }
            catch (RequestException<RequestErrorResponse> exception)
            {
                switch (exception.Response.ErrorType)
                {
                    case RequestErrorType.AccountAlreadyExists:
                        throw new AccountAlreadyExistsException();

                    default:
                        switch ((RequestErrorCategory)exception.StatusCode)
                        {
                            // A conflict status without the AccountAlreadyExists error type is
                            // mapped to the same exception.
                            case RequestErrorCategory.Conflict:
                                // In Japan account duplication error occurs in HTTP pipeline layer of SCBE
                                throw new AccountAlreadyExistsException();

                            default:
                                HandleRequestErrorAsync(exception, token);
                                throw new AccountException("internal error");
                        }
                }
            }
        }

        /// <summary>
        /// Begins signing in a user with their Facebook credentials
        /// </summary>
        public async Task<IAccount> SignInFromFacebookAsync(string accessToken, CancellationToken token)
        {
            CheckRegionSupport();

            // The vault should not have anything stored prior to logging in
            await SignOutIfLoggedInAsync(token);

            // First retrieve the account information
            var uri = String.Format(
                            Configuration.FacebookAccountInfoUriFormat,
                            accessToken);

            FacebookAccountInfoResponse response;

            try
            {
                response = await _jsonRequestHandler.RequestAsync<FacebookAccountInfoResponse, FacebookAccountInfoError>(uri,
                                                                                                                          JsonRequestType.Retrieve,
                                                                                                                          cancellationToken: token);
            }
            catch (RequestException<FacebookAccountInfoError> exception)
            {
                var error = exception.Response.Error;

                // Build out a rich error message
                throw new FacebookLoginException(error.Message + ", type: " + error.Type + ", code: " + error.Code, exception);
            }

            // Now try to get the image
            var pictureUri = String.Format(
                                    Configuration.FacebookProfilePictureUriFormat,
                                    accessToken,
                                    _preferredPhotoWidth,
                                    _preferredPhotoHeight);

            string photoUri = null;
            try
            {
                FacebookProfilePictureResponse pictureResponse = await _jsonRequestHandler.RequestAsync<FacebookProfilePictureResponse, FacebookAccountInfoError>(
                                                            pictureUri,
                                                            JsonRequestType.Retrieve,
                                                            cancellationToken: token);

                // Must not be a default pic...
                if (pictureResponse.Data != null && !pictureResponse.Data.IsDefaultProfilePicture)
                {
                    photoUri = pictureResponse.Data.PhotoUrl;
                }
            }
            catch (RequestException<FacebookAccountInfoError>)
            {
                // Failure to get a picture is not fatal
            }
            catch (NetworkException)
            {
                // Failure to get a picture is not fatal
            }

            string email = response.Email;

            var requestObject = new SignInFacebookAccountRequest
                                    {
                                        AccessToken = accessToken,
                                        Email = email,
                                        GrantType = GrantTypeFacebook
                                    };

            _requestService.SetBaseRequestFields(requestObject);
            _requestService.SetBaseSignInOrRegisterRequestFields(requestObject);

            try
            {
                var signInResponse = await _jsonRequestHandler.RequestAsync<SignInResponse, RequestErrorResponse>(
                    _requestService.EndpointUri + Configuration.SignInPath,
                    JsonRequestType.SendAndRetrieve,
                    requestObject,
                    requestStatus: RequestStatus.Successful,
                    cancellationToken: token);
                
                // Update the account state with the received token and additional information
                return await HandleSuccessfulSignInAsync(signInResponse, photoUri, isSilentSignIn: false, cancellationToken: token);
            }
            catch (RequestException<RequestErrorResponse> exception)
            {
                switch (exception.Response.ErrorType)
                {
                    case RequestErrorType.FacebookNoEmailPermission:
                    case RequestErrorType.FacebookDidNotReturnEmail:
                        throw new FacebookNoEmailException();

                    case RequestErrorType.FacebookNoPublicProfilePermission:
                        throw new FacebookNoPublicProfileException();

                    case RequestErrorType.FacebookException:
                        throw new FacebookLoginException("Facebook unknown error during login");

                    // The Facebook token was valid when the account info was fetched, but it
                    // expired before the sign-in request finished.
                    case RequestErrorType.TokenExpired:
                        // This token expiration occurs when a valid Facebook token becomes expired during the retrieval of information about the account
                        throw new FacebookLoginException("Facebook token expired before login completed");

                    default:
                        HandleRequestErrorAsync(exception, token);
                        throw new AccountException("internal error");
                }
            }
        }

        /// <summary>
        /// Despite the name, this runs synchronously. It raises TermsChanged before rethrowing a
        /// terms exception, so listeners hear about it even when the caller handles it.
        /// </summary>
        private void HandleRequestErrorAsync(RequestException<RequestErrorResponse> exception, CancellationToken cancellationToken)
        {
            try
            {
                _requestService.HandleRequestErrorAsync(exception, cancellationToken);
            }
            catch (TermsAcceptanceRequiredException exceptionTerms)
            {
                // The original exception is rethrown after notification, so callers that replace
                // errors with AccountException never reach that line for terms failures.
                this.Notify(TermsChanged, exceptionTerms);
                throw;
            }
        }

        /// <summary>
        /// Begins signing in the application with the last stored account
        /// </summary>
        public Task<IAccount> SilentSignInAsync(CancellationToken token)
        {
            return SilentSignInAsync(token, 5);
        }

        private async Task<IAccount> UpdateVaultAndSignInAsync(CancellationToken token, int retryCount, bool forceRefresh)
        {
            // Retry after a second delay
            await TaskHelper.Delay(TimeSpan.FromSeconds(1), token);

            // The vault may have been changed by another application which may provide a better token, start by updating and trying to use the vault state
            await _accountVaultService.ForceUpdateVaultAsync();

            // The silent sign in will now run with massively reduced probability of failure due to an auth race condition in the account server
            return await SilentSignInAsync(token, retryCount, forceRefresh);
        }

        /// <summary>
        /// Begins signing in the application with the last stored account and specified times to retry in the case that the authentication token expires
        /// </summary>
        private Task<IAccount> SilentSignInAsync(CancellationToken token, int retryCount)
        {
            return SilentSignInAsync(token, retryCount, false);
        }

        private async Task<IAccount> SilentSignInAsync(CancellationToken token, int retryCount, bool forceRefresh)
        {
            CheckRegionSupport();

            // If the token has not expired then return the active account
            var tokenCreatedTicks = _accountVaultService.AccessTokenCreated;
            // The cached account is returned without a network call while the stored token is
            // younger than 12 hours, unless a refresh is forced. The ticks are read as UTC, because SetTokens stores
            // DateTimeOffset.UtcNow.Ticks. A null creation time always forces the refresh request.
            if (!forceRefresh &&
                tokenCreatedTicks != null && 
                ActiveAccount != null && 
                DateTimeOffset.UtcNow - new DateTimeOffset(tokenCreatedTicks.Value, TimeSpan.Zero) < TimeSpan.FromHours(InternalTokenTimeoutH))
            {
                return ActiveAccount;
            }

            var accessTokenBeforeOperation = _accountVaultService.AccessToken;
            var refreshToken = _accountVaultService.RefreshToken;

            if (String.IsNullOrEmpty(accessTokenBeforeOperation) || String.IsNullOrEmpty(refreshToken))
            {
                throw new NotSignedInException();
            }

            var requestObject = new SilentSignInRequest
                                    {
                                        AccessToken = accessTokenBeforeOperation,
                                        RefreshToken = refreshToken,
                                        GrantType = GrantTypeRefreshToken
                                    };
            

            _requestService.SetBaseRequestFields(requestObject);
            _requestService.SetBaseSignInOrRegisterRequestFields(requestObject);

            try
            {
                try
                {
                    var signInResponse = await _jsonRequestHandler.RequestAsync<SignInResponse, RequestErrorResponse>(
                        _requestService.EndpointUri + Configuration.SignInPath,
                        JsonRequestType.SendAndRetrieve,
                        requestObject,
                        requestStatus: RequestStatus.Successful,
                        cancellationToken: token
                        );

                    // Update the account state with the received token and additional information
                    return await HandleSuccessfulSignInAsync(signInResponse, null, isSilentSignIn: true, cancellationToken: token);
                }
                catch (RequestException<RequestErrorResponse> exception)
                {
                    // This may throw a more specific exception, such as terms acceptance required.
                    // If it returns normally, the generic AccountException below is thrown.
                    HandleRequestErrorAsync(exception, token);
                }

                throw new AccountException("internal error");
            }
            catch (RefreshTokenExpiredException exception)
            {
                // A retry runs only when the exception allows it and retries remain. The public
                // overload starts at 5, so at most five retries follow the first attempt. Each
                // retry waits one second and reloads the vault before it tries again.
                if (retryCount > 0 && exception.CanRetry)
                {
                    return await UpdateVaultAndSignInAsync(token, retryCount - 1, forceRefresh);
                }

                // Restore the vault state prior to the acces token expiration
                RestoreStoredAccount(accessTokenBeforeOperation);

                // Mark the vaults access token as new so that we can recover from the remote cause of this error
                SetNewSignInRequired();

                // Only raise the once per sign in
                if (!exception.IsFirstSilentSignInTokenExpiration)
                {
                    // Test whether or not we need to change it for future instances
                    if (exception.IsFirstSilentSignInTokenExpiration = _accountVaultService.IsFirstSilentSignInTokenExpiration)
                    {
                        _accountVaultService.SetIsFirstSilentSignInTokenExpiration(false);
                    }
                }

                throw;
            }
            catch (Exception)
            {
                // Restore the vault state prior to the acces token expiration
                RestoreStoredAccount(accessTokenBeforeOperation);

                throw;
            }
        }

        private void SetNewSignInRequired()
        {
            // This reads the field without the lock. The flag is persisted so
            // IsSignedInWithValidToken stays false after restart until an interactive sign-in.
            if (_activeAccount != null)
            {
                _activeAccount.IsNewSignInRequired = true;
                _accountVaultService.SetAccount(_activeAccount);
            }
        }

        private void RestoreStoredAccount(string accessTokenBeforeOperation)
        {
            var activeAccountReferenceNull = ActiveAccount == null;

            // The field is assigned directly, bypassing the setter, so the vault is not rewritten
            // with the value it just supplied.
            _activeAccount = _accountVaultService.Account;

            // The service state set to changed if we didn't have an account before or if the account now has a different token
            var activeAccountChange = ActiveAccount != null ? ActiveAccount.Token : null;
            // The event fires when an account appears where there was none, or when the stored
            // token is non-null and differs from the one sent. A change to null does not fire it.
            if ((activeAccountReferenceNull && ActiveAccount != null) ||
                (activeAccountChange != accessTokenBeforeOperation && activeAccountChange != null))
            {
                this.Notify(AccountChanged, ActiveAccount);
            }
        }

        /// <summary>
        /// Determines whether an new user signin is required to complete the migration of a NOA account
        /// </summary>
        /// <returns>Boolean indicating if a new signin is required</returns>
        public Task<bool> GetIsNoaMigrationRequiredAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(false);
        }

        /// <summary>
        /// Begins signing the user in with an here email address, and password combination
        /// </summary>
        public async Task<IAccount> SignInFromHereAsync(string email, string password, CancellationToken cancellationToken)
        {
            CheckRegionSupport();

            // The vault should not have anything stored prior to logging in
            await SignOutIfLoggedInAsync(cancellationToken);

            var requestObject = new SignInRequest
                                    {
                                        Email = email,
                                        Password = password,
                                        GrantType = GrantTypePassword
                                    };

            _requestService.SetBaseRequestFields(requestObject);
            _requestService.SetBaseSignInOrRegisterRequestFields(requestObject);

            try
            {
                var signInResponse = await _jsonRequestHandler.RequestAsync<SignInResponse, RequestErrorResponse>(
                    _requestService.EndpointUri + Configuration.SignInPath,
                    JsonRequestType.SendAndRetrieve,
                    requestObject,
                    requestStatus:RequestStatus.Successful,
                    cancellationToken: cancellationToken);
                
                // Update the account state with the received token and additional information
                return await HandleSuccessfulSignInAsync(signInResponse, null, isSilentSignIn: false, cancellationToken: cancellationToken);
            }
            catch (RequestException<RequestErrorResponse> exception)
            {
                switch (exception.Response.ErrorType)
                {
                    case RequestErrorType.InvalidUserCredientals:
                        {
                            throw new InvalidCredentialsException();
                        }
                    case RequestErrorType.UserNotFound:
                        {
                            throw new AccountDoesNotExistException();
                        }
                    case RequestErrorType.AccountLockedDueToFailedLogins:
                        throw new AccountLockedException();

                    default:
                        {
                            HandleRequestErrorAsync(exception, cancellationToken);
                            throw new AccountException("internal error");
                        }
                }
            }
        }

        /// <summary>
        /// Handles the completion of a successful native sign in
        /// </summary>
        private async Task<IAccount> HandleSuccessfulSignInAsync(SignInResponse signInResponse, string photoUri, bool isSilentSignIn, CancellationToken cancellationToken)
        {
            // In the case of success, store the token and request the rest of the user data...
            var accessToken = signInResponse.AccessToken;
            // The tokens and the creation time are persisted before user data is fetched. A later
            // failure therefore still leaves a usable refresh token in the vault.
            _accountVaultService.SetTokens(accessToken, signInResponse.RefreshToken, DateTimeOffset.UtcNow.Ticks);

            try
            {
                var userDataResponse =
                    await _jsonRequestHandler.RequestAsync<UserDataResponse, RequestErrorResponse>(
                        _requestService.EndpointUri + Configuration.UserDataPath,
                        JsonRequestType.Retrieve,
                        authInfoScheme: "Bearer",
                        authInfoToken: accessToken,
                        requestStatus: RequestStatus.Successful,
                        cancellationToken: cancellationToken);

                Model.Account result;

                // The outer lock is taken again by the ActiveAccount setter. C# monitors are
                // re-entrant, so this does not deadlock. The account and its photo are set as one
                // step for other readers.
                lock (_activeAccountLock)
                {
                    // Create/update the ActiveAccount
                    ActiveAccount =
                        result =
                        new Model.Account
                            {
                                Email = userDataResponse.Email,
                                FirstName = userDataResponse.FirstName,
                                LastName = userDataResponse.LastName,
                                UserCountry = userDataResponse.CountryCode,
                                UserId = userDataResponse.UserId,
                                Token = accessToken
                            };

                    if (photoUri != null)
                    {
                        // PhotoUri is assigned after the setter has already written the account to
                        // the vault. The vault copy may therefore lack the photo until the account
                        // is saved again.
                        ActiveAccount.PhotoUri = new Uri(photoUri);
                    }
                }

                // And raise all the relevant events
                this.Notify(AccountChanged, result);

                return result;
            }
            finally
            {
                // Raise the signed in event
                if (ActiveAccount != null || _accountVaultService.Account != null)
                {
                    // Assume that signin can have completed even with an exception thrown during post activity
                    this.Notify(SignedIn, isSilentSignIn ? SignInType.Silent : SignInType.NonSilent);

                    // Should we automatically refresh once expired?
                    if (_timedTokenRefresh)
                    {
                        // The time to refresh is the expiry time - our perferred warning time
                        var timeToRefresh = signInResponse.ExpiresIn - _startTokenRefreshEarlyBy;
                        if (timeToRefresh > MaxTokenRefreshInterval)
                        {
                            timeToRefresh = MaxTokenRefreshInterval;
                        }

                        // Don't request a refresh too frequently
                        if (timeToRefresh < _minimumIntervalBetweenTokenRefreshes)
                        {
                            timeToRefresh = _minimumIntervalBetweenTokenRefreshes;
                        }

                        StartTokenTimedRefresh(timeToRefresh);
                    }

                    // Fix migration state on completion of sign in
                    FixMigrationStateIfNeeded();
                }
            }
        }

        private void FixMigrationStateIfNeeded()
        {
            if (!_accountVaultService.IsIncompleteMigrationState)
            {
                return;
            }

            _accountVaultService.RemoveMigrationState();
            // This is not awaited. It runs in the background, and its failures are reported only
            // through BackgroundExceptionHandler. The migration marker is removed first, so the
            // fix is attempted at most once per stored marker.
            FixScbeAndUpdateStateAsync();
        }

        private async Task FixScbeAndUpdateStateAsync()
        {
            try
            {
                await DispatcherUtilities.RunAsync(_runScbeInContext, FixScbeAndUpdateStateInCurrentContextAsync);
            }
            catch (Exception exception)
            {
                if (BackgroundExceptionHandler != null)
                {
                    BackgroundExceptionHandler(exception);
                }
            }
        }

        private async Task FixScbeAndUpdateStateInCurrentContextAsync()
        {
            // The first step waits for any ongoing sync and then resets the last sync time. The
            // second step runs a full sync. Both go through a latest-wins executor, so a newer
            // call supersedes an older one.
            await _scbeSyncExecutor.ExecuteAsync(WaitOngoingSynchronizationCompletedAsync, ResetLastSyncTime);
            await _scbeSyncExecutor.ExecuteAsync(SynchronizeUntilCompletedAsync);
        }

        private Task WaitOngoingSynchronizationCompletedAsync(CancellationToken cancellationToken)
        {
            return _scbeService.WaitOngoingSynchronizationCompletedAsync(cancellationToken);
        }

        private void ResetLastSyncTime()
        {
            _scbeService.ResetLastSyncTime();
        }

        /// <summary>
        /// Only TaskCanceledException triggers a retry, after 60 seconds. Other exceptions end the
        /// loop and reach the background handler. Cancelling the token makes the delay throw, which
        /// ends the loop.
        /// </summary>
        private async Task SynchronizeUntilCompletedAsync(CancellationToken cancellationToken)
        {
            while (true)
            {
                try
                {
                    await _scbeService.SynchronizeAsync(cancellationToken);
                    break;
                }
                catch (TaskCanceledException)
                {
                    // When the caller's token is already cancelled, this delay throws and ends the
                    // loop, so retries do not go on forever after cancellation.
                    await TaskHelper.Delay(ScbeSyncRetryDelay, cancellationToken);
                }
            }
        }

        /// <summary>
        /// This is async void because callers do not wait for it. Any failure inside is caught by
        /// DelayedSilentSignAsync. A newer call on the executor replaces the pending refresh.
        /// </summary>
        private async void StartTokenTimedRefresh(TimeSpan timeToRefresh)
        {
            // Don't kick off in the panic position.
            if (_disposed)
            {
                return;
            }

            async Task TokenCoreAsync(CancellationToken token)
            {
                await this.DelayedSilentSignAsync(timeToRefresh, token);
            }

            // Kick off the async action
            await _timedTokenRefreshExecutor.ExecuteAsync(TokenCoreAsync);
        }

        private async Task DelayedSilentSignAsync(TimeSpan timeToRefresh, CancellationToken token)
        {
            try
            {
                await TaskHelper.Delay(timeToRefresh, token);
                // The timed refresh gets the full retry count and always contacts the server. A
                // successful silent sign-in schedules the next timed refresh from its finally
                // block.
                await SilentSignInAsync(token, 5, true);
            }
            catch (TaskCanceledException)
            {
                // We have been killed, don't continue token refresh given that the new account is handling this
            }
            catch (Exception exception)
            {
                if (BackgroundExceptionHandler != null)
                {
                    BackgroundExceptionHandler(exception);
                }
            }
        }

        /// <summary>
        /// Updates information about a user's account
        /// </summary>
        public async Task UpdateAccountInformationAsync(bool marketingEnabled, CancellationToken cancellationToken)
        {
            CheckRegionSupport();
            
            var accessTokenBeforeOperation = _accountVaultService.AccessToken;
            if (String.IsNullOrEmpty(accessTokenBeforeOperation))
            {
                throw new NotSignedInException();
            }

            var requestObject = new UpdateAccountRequest
                                    {
                                        MarketingEnabled = marketingEnabled
                                    };

            try
            {
                await _jsonRequestHandler.RequestAsync<object, RequestErrorResponse>(
                    _requestService.EndpointUri + Configuration.UserDataPath,
                    JsonRequestType.Update,
                    requestObject,
                    authInfoScheme: "Bearer",
                    authInfoToken: accessTokenBeforeOperation,
                    requestStatus: RequestStatus.Successful,
                    cancellationToken: cancellationToken);
            }
            catch (RequestException<RequestErrorResponse> exception)
            {
                HandleRequestErrorAsync(exception, cancellationToken);
                throw new AccountException("internal error");
            }
        }

        /// <summary>
        /// Signs the user out
        /// </summary>
        public async Task SignOutAsync(CancellationToken cancellationToken)
        {
            CheckRegionSupport();

            var accessToken = string.Empty;
            lock (_activeAccountLock)
            {
                accessToken = _accountVaultService.AccessToken;
                // Memory and the vault are cleared under the lock before the server call. Locally
                // the user is signed out even if the request fails or is cancelled.
                _activeAccount = null;

                // Zero out everything that is relating to user data
                _accountVaultService.ClearAccountData();
            }

            // Notify the account has been removed
            this.Notify(AccountChanged, null);

            // This check comes after clearing and after notifying, so subscribers see
            // AccountChanged with null even when nobody was signed in.
            if (String.IsNullOrEmpty(accessToken))
            {
                throw new NotSignedInException();
            }

            // Remove the token request refresh
            CancelCurrentTokenTimedRefresh();

            try
            {
                await _jsonRequestHandler.RequestAsync<object, RequestErrorResponse>(
                    _requestService.EndpointUri + Configuration.SignOutPath,
                    JsonRequestType.SendAndRetrieve,
                    authInfoScheme: "Bearer",
                    authInfoToken: accessToken,
                    requestStatus: RequestStatus.Successful,
                    cancellationToken: cancellationToken);
            }
            catch (RequestException<RequestErrorResponse> exception)
            {
                switch (exception.Response.ErrorType)
                {
                    // These outcomes mean the server session is already unusable. The local
                    // sign-out stands, and no error is raised.
                    case RequestErrorType.InvalidAccessToken: // Token is garbage - but account is failed/logged out anyway
                    case RequestErrorType.UserNotFound:
                        return;
                }

                switch ((RequestErrorCategory)exception.StatusCode)
                {
                    case RequestErrorCategory.AuthenticationError:
                        return;
                }

                HandleRequestErrorAsync(exception, cancellationToken);
                throw new AccountException("internal error");
            }
        }

        /// <summary>
        /// Signs the user out
        /// </summary>
        private async Task SignOutIfLoggedInAsync(CancellationToken token)
        {
            var accessToken = string.Empty;
            lock (_activeAccountLock)
            {
                accessToken = _accountVaultService.AccessToken;
            }

            // If signed in then sign out
            if (!String.IsNullOrEmpty(accessToken))
            {
                try
                {
                    await SignOutAsync(token);
                }
                catch (Exception exception)
                {
                    if (BackgroundExceptionHandler != null)
                    {
                        BackgroundExceptionHandler(exception);
                    }
                }
            }
        }

        /// <summary>
        /// Cancels the current token refresh, if any
        /// </summary>
        private void CancelCurrentTokenTimedRefresh()
        {
            _timedTokenRefreshExecutor.CancelOwnedTask();
        }

        /// <summary>
        /// Accept terms with token
        /// </summary>
        public async Task AcceptTermsAsync(string termsReacceptanceToken, CancellationToken cancellationToken)
        {
            CheckRegionSupport();

            var requestObject = new AcceptTermsRequest
                                    {
                                        TermsReacceptanceToken = termsReacceptanceToken
                                    };

            _requestService.SetBaseRequestFields(requestObject);

            try
            {
                await _jsonRequestHandler.RequestAsync<object, RequestErrorResponse>(
                    _requestService.EndpointUri + Configuration.AcceptTermsPath,
                    JsonRequestType.SendAndRetrieve,
                    requestObject,
                    requestStatus: RequestStatus.Successful,
                    cancellationToken: cancellationToken);
            }
            catch (RequestException<RequestErrorResponse> exception)
            {
                switch (exception.Response.ErrorType)
                {
                    case RequestErrorType.InvalidAccessToken:
                        throw new TermsAcceptanceTokenExpiredException();

                    // Other errors go to the shared handler. If that handler does not throw, a
                    // generic AccountException is thrown.
                    default:
                        HandleRequestErrorAsync(exception, cancellationToken);
                        throw new AccountException("internal error");
                }
            }
        }

        /// <summary>
        /// Begins migrating a logged in NOA account
        /// </summary>
        public Task MigrateNoaAccountAsync(string noaAccessToken, CancellationToken token)
        {
            throw new AccountException("migration disabled");
        }

        /// <summary>
        /// Requests password reset email be sent
        /// </summary>
        public async Task RequestPasswordResetAsync(string email, CancellationToken cancellationToken)
        {
            CheckRegionSupport();

            var requestObject = new Model.PasswordResetRequest
            {
                Email = email
            };

            _requestService.SetBaseRequestFields(requestObject);

            try
            {
                await _jsonRequestHandler.RequestAsync<object, RequestErrorResponse>(
                    _requestService.EndpointUri + Configuration.PasswordResetPath,
                    JsonRequestType.SendAndRetrieve,
                    requestObject,
                    requestStatus: RequestStatus.Created,
                    cancellationToken: cancellationToken);
            }
            catch (RequestException<RequestErrorResponse> exception)
            {
                switch (exception.Response.ErrorType)
                {
                    case RequestErrorType.UserNotFound:
                        throw new AccountDoesNotExistException();

                    // If the shared handler does not throw, a generic AccountException is thrown.
                    default:
                        HandleRequestErrorAsync(exception, cancellationToken);
                        throw new AccountException("internal error");
                }
            }
        }

        private void CheckRegionSupport()
        {
            if (IsUnsupportedRegion)
            {
                throw new EmbargoedCountryException("Functionality not supported in China");
            }
        }

        private void HandleMigrationBackgroundException(Exception exception)
        {
            if (BackgroundExceptionHandler != null)
            {
                BackgroundExceptionHandler(exception);
            }
        }
    }
}

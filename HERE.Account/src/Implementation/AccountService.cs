using System;
using System.Threading;
using System.Threading.Tasks;
using HERE.Account.Exceptions;
using HERE.Analytics;

namespace HERE.Account.Implementation
{
    /// <summary>
    /// This is concurrency safe wrapper class for AccountServiceImpl. It will queue operations and not allow concurrent operation 
    /// calls on the AccountServiceImpl instance it wraps. This includes callbacks that will be called within IAccountServiceListener methods 
    /// (e.g. AccountServiceImpl.SignIn,AccountService.SignIn from inSignedIn). AccountService will internally pipe these calls 
    /// and call into AccountServiceImpl once it has completed the last call. If AccountService is called from callbacks, it will queue up the requests. If AccountService receives multiple 
    /// calls in quick succession, it will pipe them internally and execute them in the same order the calls were made in.    
    /// </summary>
    public class AccountService : IAccountService
    {
        /// <summary>
        /// Every member either forwards straight to this instance or runs it through the operation
        /// queue below.
        /// </summary>
        readonly IAccountService _accountService;

        /// <summary>
        /// Returns the current state of the account service. If this flag returns true, SilentSignInAsync() WILL fail.
        /// Use SignInFromHereAsync() or SignInFromFacebookAsync()
        /// </summary>
        public bool IsUnsupportedRegion => _accountService.IsUnsupportedRegion;

        /// <summary>
        /// Gets the account associated with the current access token. When not signed-in, null should be returned.
        /// Call SilentSignInAsync() to sign in with the current access token and get the account.
        /// To check the validity of the account, use <see cref="IsSignedInWithValidToken"/>
        /// </summary>
        public IAccount SignedInAccount => _accountService.SignedInAccount;

        /// <summary>
        /// Gets if the account is signed-in and if there is a valid user token.
        /// </summary>
        public bool IsSignedInWithValidToken => _accountService.IsSignedInWithValidToken;

        /// <summary>
        /// This event gets triggered when the account is changed, be it user data update, sign-in/out, or upon terms acceptance failure.
        /// Will be executed in main thread.
        /// </summary>
        public event EventHandler<IAccount> AccountChanged
        {
            // Subscriptions go to the wrapped service, and this wrapper keeps no handler list of
            // its own. The same holds for the other events.
            add { _accountService.AccountChanged += value; }
            remove { _accountService.AccountChanged -= value; }
        }

        /// <summary>
        /// The BackgroundExceptionHandler event will be triggered by the platform-specific implementations of AccountService 
        /// when an exception has been thrown DURING BACKGROUND OPERATIONS
        /// This means only exceptions that resulted from SilentSignIn (on application resume) and Saving/Retrieving data 
        /// from/to the application's vault will be handled.
        /// (Saving/retrieving data to/from a native vault can be started internally by all AccountService methods.)
        /// This also means that any Task returned by one of the IAccount.* methods will NOT throw  one of these exceptions!
        /// Sign in/out, Retrieving extended account data, SignUp*, Token-Handling issues are NOT handled in this event.
        /// Full list of handled exceptions:
        /// - SceCrashedException
        /// - TokensUnavailableException
        /// - TokenReadException
        /// - TokenWriteException
        /// - NoTokenException
        /// - UserCountryChangedException
        /// - MigrationException
        /// Will be executed in main thread.
        /// </summary>
        public event ExceptionHandler BackgroundExceptionHandler
        {
            add { _accountService.BackgroundExceptionHandler += value; }
            remove { _accountService.BackgroundExceptionHandler -= value; }
        }

        /// <summary>
        /// Event that is triggered when AccountService has gotten an updated set of Terms from SCBE and needs the user to accept it.
        /// Will be executed in main thread.
        /// </summary>
        public event EventHandler<TermsAcceptanceRequiredException> TermsChanged
        {
            add { _accountService.TermsChanged += value; }
            remove { _accountService.TermsChanged -= value; }
        }

        /// <summary>
        /// Optional event that is triggered every time the user is successfully signed in.
        /// This will be invoked after every regular sign-in operation, resume and signing up.
        /// Will be executed in main thread.
        /// </summary>
        public event EventHandler<SignInType> SignedIn
        {
            add { _accountService.SignedIn += value; }
            remove { _accountService.SignedIn -= value; }
        }

        /// <summary>
        /// Contructor of this class initializing internal service impl
        /// </summary>
        public AccountService(AccountConfiguration config, IVaultService vaultService, IScbeService scbeService, IAnalyticsService analyticsService, SynchronizationContext runScbeInContext)
            : this(new AccountServiceImpl(config, vaultService, scbeService ,analyticsService,runScbeInContext))
        {
        }

        /// <summary>
        /// Guards both _currentOperationTask and _currentSilentSignInTask so that reading and
        /// replacing them is one atomic step.
        /// </summary>
        readonly object _operationLock = new  object();
        Task _currentOperationTask;

        /// <summary>
        /// Constructor that wraps AccountServiceImpl and queues account operations
        /// </summary>
        public AccountService(IAccountService accountService)
        {
            _accountService = accountService;
            // Seeds the queue with a completed task so the first operation starts without waiting.
            _currentOperationTask =  Task.FromResult<object>(null);
        }

        /// <summary>
        /// Resumes the account service by starting background sign-in operation and vault observing in Android.
        /// </summary>
        /// <returns>Running ResumeAsync.</returns>
        public Task ResumeAsync()
        {
            // Not queued: this runs at once, alongside whatever operation is queued or running.
            return _accountService.ResumeAsync();
        }

        /// <summary>
        /// Creates a new account using the account service
        /// </summary>
        /// <param name="email">The user email</param>
        /// <param name="firstName">First name</param>
        /// <param name="lastName">Last name</param>
        /// <param name="dayOfBirth">Day of birth</param>
        /// <param name="password">Password</param>
        /// <param name="token">CancellationToken to stop waiting.</param>
        public Task CreateAccountAsync(string email, string firstName, string lastName, DateTime dayOfBirth, string password, CancellationToken token)
        {
            return PipeOperation(
                () => _accountService.CreateAccountAsync(
                    email, firstName, lastName, dayOfBirth, password, token
                ),
                token
            );
        }

        /// <summary>
        /// Sign-in using an existing Facebook account
        /// </summary>
        /// <param name="accessToken">Access token from Facebook login SDK</param>
        /// <param name="token">CancellationToken to stop waiting.</param>
        public Task<IAccount> SignInFromFacebookAsync(string accessToken, CancellationToken token)
        {
            return PipeOperation(
                () => _accountService.SignInFromFacebookAsync(accessToken, token),
                token
            );
        }

        /// <summary>
        /// Signing-in using an existing account of the account service
        /// </summary>
        /// <param name="email">Email</param>
        /// <param name="password">Password</param>
        /// <param name="token">CancellationToken to stop waiting.</param>
        public Task<IAccount> SignInFromHereAsync(string email, string password, CancellationToken token)
        {
            return PipeOperation(
                () => _accountService.SignInFromHereAsync(email, password, token),
                token
            );
        }

        /// <summary>
        /// Signs in to the account platform using a token stored from a previous session.
        /// </summary>
        /// <param name="token">CancellationToken to stop waiting.</param>
        /// <returns>running Task SilentSignInAsync</returns>
        public async Task<IAccount> SilentSignInAsync(CancellationToken token)
        {
            // Concurrent silent sign-ins share one queued task instead of each adding a new entry
            // to the queue.
            Task<IAccount> silentSignInTask;
            bool isCurrentSilentSignInTaskNew = false;

            lock (_operationLock)
            {
                if (_currentSilentSignInTask == null)
                {
                    // PipeOperation takes _operationLock again. Monitor locks are re-entrant on
                    // the same thread, so this does not deadlock. PipeOperation sets the shared
                    // field to null, and this assignment then overwrites that.
                    _currentSilentSignInTask = PipeOperation(() => _accountService.SilentSignInAsync(token), token);
                    // Only the caller that created the shared task clears it, so callers that
                    // joined it leave it in place.
                    isCurrentSilentSignInTaskNew = true;
                }
                // A caller that joins an existing task is bound by the creator's cancellation
                // token, not its own.
                silentSignInTask = _currentSilentSignInTask;
            }

            try
            {
                // A failure or cancellation reaches every caller sharing this task.
                return await silentSignInTask;
            }
            finally
            {
                // Clearing the field on completion means the next call starts a fresh sign-in
                // instead of reusing an old result.
                if (isCurrentSilentSignInTaskNew)
                {
                    lock (_operationLock)
                    {
                        _currentSilentSignInTask = null;
                    }
                }
            }
        }

        /// <summary>
        /// Update account information.
        /// This method requires an access token to be avaible, either from a previous sign-in or from a silent sign-in.
        /// Please check call 'IsSignedInWithValidToken' before calling this method!
        /// </summary>
        /// <param name="marketingEnabled">Flag to toggle marketing preferences</param>
        /// <param name="token">CancellationToken to stop waiting.</param>
        public Task UpdateAccountInformationAsync(bool marketingEnabled ,CancellationToken token)
        {
            return PipeOperation(
                () => _accountService.UpdateAccountInformationAsync(marketingEnabled, token),
                token
            );
        }

        /// <summary>
        /// Signs out of the account platform, and clears temporal tokens stored in the application's native vault.
        /// </summary>
        public Task SignOutAsync(CancellationToken token)
        {
            return PipeOperation(
                () => _accountService.SignOutAsync(token),
                token
            );
        }

        /// <summary>
        /// Confirms the updated terms of Service. Users are required to read and agree the terms of service,
        /// which are availabe directly via urls.SCBE may request users to re-consent. 
		/// This function allows the user to accept reConsentment.Uri links can be accessed through the TermsAcceptanceRequiredException given by the TermsChanged event.
        /// </summary>
        /// <param name="termsReacceptanceToken">reacceptance token string</param>
        /// <param name="token">CancellationToken to stop waiting.</param>
        public Task AcceptTermsAsync(string termsReacceptanceToken, CancellationToken token)
        {
            return PipeOperation(
                () => _accountService.AcceptTermsAsync(termsReacceptanceToken, token),
                token
            );
        }

        /// <summary>
        /// Requests a password reset link to be sent to the user's email
        /// </summary>
        /// <param name="email">The user email</param>
        /// <param name="token">CancellationToken to stop waiting.</param>
        public Task RequestPasswordResetAsync(string email, CancellationToken token)
        {
            return PipeOperation(
                () => _accountService.RequestPasswordResetAsync(email, token),
                token
            );
        }

        private Task PipeOperation(Func<Task> action, CancellationToken token)
        {
            // Adapts void operations to Task<object> so both overloads feed the same queue. The
            // null result is only a placeholder.
            return PipeOperation<object>(async () =>
            {
                await action();
                return null;
            }, token);
        }

        private Task<T> PipeOperation<T>(Func<Task<T>> action, CancellationToken token)
        {
            Task<T> taskWrapper;
            // The lock makes "chain onto the current tail, then become the new tail" atomic. This
            // is what makes operations run in call order, even when they are called from several
            // threads or from inside callbacks.
            lock (_operationLock)
            {
                var previousTask = _currentOperationTask;
                taskWrapper = ExecuteInOrder(previousTask, action,token);
                _currentOperationTask = Task.WhenAll(WaitForUnrelatedTask(previousTask), WaitForUnrelatedTask(taskWrapper));
                // Any newly queued operation ends sharing of an earlier silent sign-in. A later
                // SilentSignInAsync call then queues behind this operation instead of joining a
                // result that may be out of date.
                _currentSilentSignInTask = null;
            }
            return taskWrapper;
        }

        private Task<IAccount> _currentSilentSignInTask;

        /// <summary>
        /// Only the predecessor's completion matters here. Its exception is dropped so that one
        /// failed call does not block every later one. The predecessor's own caller still sees the
        /// failure through its own task.
        /// </summary>
        private static async Task WaitForUnrelatedTask(Task task)
        {
            try
            {
                await task;
            }
            catch (Exception)
            {
                //ignore exception as caller didn't care about when task failed .. just that it was completed.
            }
        }

        private static async Task<T> ExecuteInOrder<T>(Task waitForTask, Func<Task<T>> action, CancellationToken token)
        {
            // Delay(-1) never finishes on its own, so it only completes if the token is cancelled.
            // Racing it against the predecessor lets cancellation stop the wait.
            var timerTask = Task.Delay(-1,token);
            Task firstCompletedTask = await Task.WhenAny(WaitForUnrelatedTask(waitForTask), timerTask);
            // Awaiting the cancelled delay throws TaskCanceledException, and the action is then
            // never started. Cancellation ends only this wait: the predecessor keeps running.
            if (firstCompletedTask == timerTask) await timerTask; //will throw if cancelled
            // Once the action has started, the token reaches it only through the closure's own
            // token argument.
            return await action();
        }

        /// <summary>
        /// Dispose resources 
        /// </summary>
        public void Dispose()
        {
            // Disposes the wrapped service at once; it does not wait for queued operations.
            _accountService.Dispose();
        }
    }
}

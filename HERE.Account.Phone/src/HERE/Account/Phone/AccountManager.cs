/*
 * Holds process-wide account services behind a static facade; each service property's getter
 * blocks on its own ManualResetEvent until a setter has stored a value. Initialize checks the
 * configuration and sets configuration, analytics, resources and the page resolver on the calling
 * thread. It then builds the vault, Ftu, account and Facebook services on thread-pool work items,
 * whose constructors read other gated properties and so wait for their dependencies. The returned
 * task completes once all eight events are signaled. The navigation helpers turn an AccountPages
 * value into a relative page address through the resolver, and China variants also resolve an
 * offline user account.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using HERE.Account.Common;
using HERE.Account.Exceptions;
using HERE.Account.Implementation;
using HERE.Account.Phone.DisabledServices;
using HERE.Account.Phone.i18n;
using HERE.Account.Phone.Services;
using HERE.Common;
using HERE.Analytics;
using Microsoft.Phone.Net.NetworkInformation;
using HERE.Account.Model;

namespace HERE.Account.Phone
{
    public static class AccountManager
    {
        /// <summary>
        /// Vault keys under which a resolved China user id and its country are stored, so later
        /// starts skip the lookup service; DefaultUserCountry is used when no country is stored or
        /// returned.
        /// </summary>
        private const string VaultKeyChinaUserId = "china-user-id";
        private const string VaultKeyChinaUserCountry = "china-user-country";
        private const string DefaultUserCountry = "CN";

        /// <summary>
        /// Each gate starts unsignaled; once its setter calls Set, the event stays signaled, so
        /// every later getter call returns at once and a second assignment just replaces the value.
        /// </summary>
        private static readonly ManualResetEvent VaultServiceLock = new ManualResetEvent(false);
        static IVaultService _vaultService;
        public static IFtuService FtuService
        {
            // Blocks the caller until FtuService has been assigned, either by Initialize's work
            // item or by InitializeDisabled.
            get
            {
                FtuServiceLock.WaitOne();
                return _ftuService;
            }
            private set
            {
                _ftuService = value;
                FtuServiceLock.Set();
            }
        }

        private static readonly ManualResetEvent FtuServiceLock = new ManualResetEvent(false);
        static IFtuService _ftuService;
        public static IAccountService AccountService
        {
            get
            {
                AccountServiceLock.WaitOne();
                return _accountService;
            }
            private set
            {
                _accountService = value;
                // Set must run before subscribing, because SubscribeToAccountEvents reads this
                // same getter, which would otherwise wait on the unsignaled event forever. Each
                // assignment adds a handler to the newly assigned service.
                AccountServiceLock.Set();
                SubscribeToAccountEvents();
            }
        }
        private static readonly ManualResetEvent AnalyticsServiceLock = new ManualResetEvent(false);
        static HERE.Analytics.IAnalyticsService _analyticsService;
        private static readonly ManualResetEvent AccountServiceLock = new ManualResetEvent(false);
        static IAccountService _accountService;
        private static readonly ManualResetEvent FacebookAuthenticationServiceLock = new ManualResetEvent(false);
        static IFacebookAuthenticationService _facebookAuthenticationService;
        private static readonly ManualResetEvent ResourcesLock = new ManualResetEvent(false);
        static ResourceDictionary _resources;

        static AccountConfiguration _config;
        static IPageNameResolver _pageNameResolver;
        static Services.NoaIdService _noaIdService;
        static TextService _textService;

        /// <summary>
        /// Shared by every caller of GetChinaOfflineUserAccount. Only RetrieveChinaUserId completes
        /// it, and that runs only for China-variant configurations, so otherwise the task stays
        /// pending.
        /// </summary>
        private static TaskCompletionSource<IAccount> _chinaAccountTcs = new TaskCompletionSource<IAccount>();

        public static System.Version OsVersion
        {
            get
            {
                return Environment.OSVersion.Version;
            }
        }

        public static bool EndOfLifeDatePassed
        {
            // True once the local clock reaches a fixed cutoff; the comparison uses local time,
            // not UTC.
            get { return DateTime.Now.CompareTo(new System.DateTime(2016, 6, 30)) >= 0; }
        }

        public static TextService TextService
        {
            get
            {
                // Created on first access rather than by Initialize, so it is usable before
                // initialization.
                return _textService ?? (_textService = new TextService());
            }
        }

        public static IPageNameResolver PageNameResolver
        {
            get 
            {
                // Both navigation helpers read this, so navigating before Initialize or
                // InitializeDisabled blocks the calling thread.
                PageNameResolverLock.WaitOne();
                return _pageNameResolver;
            }
            private set
            { 
                _pageNameResolver = value; 
                PageNameResolverLock.Set();
            }
        }

        internal static IVaultService VaultService
        {
            get
            {
                VaultServiceLock.WaitOne();
                return _vaultService;
            }
            private set
            {
                _vaultService = value;
                VaultServiceLock.Set();
            }
        }

        internal static HERE.Analytics.IAnalyticsService AnalyticsService
        {
            get
            {
                AnalyticsServiceLock.WaitOne();
                return _analyticsService;
            }
            private set
            {
                _analyticsService = value;
                AnalyticsServiceLock.Set();
            }
        }

        internal static IFacebookAuthenticationService FacebookAuthenticationService
        {
            get
            {
                FacebookAuthenticationServiceLock.WaitOne();
                return _facebookAuthenticationService;
            }
            private set 
            { 
                _facebookAuthenticationService = value;
                FacebookAuthenticationServiceLock.Set();
            }
        }

        internal static ResourceDictionary Resources
        {
            get
            {
                ResourcesLock.WaitOne();
                return _resources;
            }
            private set
            { 
                _resources = value; 
                ResourcesLock.Set();
            }
        }
        
        private static readonly ManualResetEvent ConfigLock = new ManualResetEvent(false);
        internal static AccountConfiguration Configuration
        {
            get
            {
                ConfigLock.WaitOne();
                return _config;
            }
            private set
            { 
                _config = value;
                ConfigLock.Set();
            }
        }

        private static readonly ManualResetEvent PageNameResolverLock = new ManualResetEvent(false);

        public static Task<IAccount> GetChinaOfflineUserAccount()
        {
            return _chinaAccountTcs.Task;
        }

        public static void InitializeDisabled()
        {
            // Sets only FtuService, AccountService and PageNameResolver, the last with a filter
            // that disables all navigation. Vault, analytics, Facebook, resources and
            // configuration stay unset, so their getters keep blocking.
            AppEnvironment.IsTesting = false;
            FtuService = new DisabledFtuService();
            AccountService = new DisabledAccountService();
            PageNameResolver = new PageNameResolver(new PageNavigationFilter(PageFilters.DisableAllNavigationFilter));
        }

        public static Task Initialize(AccountConfiguration configuration, IServiceFactory serviceFactory, SynchronizationContext mainThreadContext)
        {
            // Validation runs first, so a bad configuration throws ArgumentException before any
            // service or gate is touched.
            CheckConfiguration(configuration);
            // Overwrites any caller-supplied country with the device's current region, converted
            // from its two-letter ISO name to a three-letter code.
            configuration.UserCountryCode =
                CountryCodeMap.GetThreeLetterCode(System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName);
            // Configuration is stored before any work is queued, because the service constructors
            // below read it through the blocking getter.
            Configuration = configuration;
            AppEnvironment.IsTesting = false;
            AppEnvironment.Type = configuration.Environment;
            Configuration.FacebookId = configuration.FacebookId;
            AnalyticsService = serviceFactory.Analytics;
            var scbeService = serviceFactory.Scbe;
            Resources = new ResourceDictionary()
            {
                Source = "/HERE.Account.Phone;component/Controls/HereAccountStyles.xaml".ToUri()
            };

            // Accepts every page by default; China variants swap in their own filter.
            PageNavigationFilter pageNavigationFilter = new PageNavigationFilter(PageFilters.AcceptAllNavigationFilter);
            if (configuration.IsChinaVariant)
            {
                pageNavigationFilter = new PageNavigationFilter(PageFilters.ChinaVariantNavigationFilter);
            }
            PageNameResolver = new PageNameResolver(pageNavigationFilter);

            // These four work items may run in any order. FtuService and AccountService read
            // VaultService through its getter, which waits until the first item has stored the
            // vault.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                VaultService = new VaultService();
            });

            ThreadPool.QueueUserWorkItem(_ =>
            {
                FtuService = new FtuService(Configuration, VaultService);
            });

            ThreadPool.QueueUserWorkItem(_ =>
            {
                AccountService = new AccountService(Configuration, VaultService, scbeService, AnalyticsService, mainThreadContext);
            });

            ThreadPool.QueueUserWorkItem(_ =>
            {
                FacebookAuthenticationService = new FacebookAuthenticationService(Configuration.FacebookId);
            });

#pragma warning disable 4014
            // Use ThreadPool for best startup performance
            if (configuration.IsChinaVariant)
            {
                // Completes _chinaAccountTcs once the stored or looked-up account is known; the
                // Task it returns is not observed here.
                ThreadPool.QueueUserWorkItem(async _ =>
                {
                    await RetrieveChinaUserId();
                });
            }
#pragma warning restore 4014

            var tcs = new TaskCompletionSource<object>();
            // A separate work item waits on all eight gates in turn and then completes the
            // returned task. Awaiting Initialize therefore means every gated property reads
            // without blocking.
            System.Threading.ThreadPool.QueueUserWorkItem(_ =>
            {
                AccountManager.VaultServiceLock.WaitOne();
                AccountManager.FtuServiceLock.WaitOne();
                AccountManager.AnalyticsServiceLock.WaitOne();
                AccountManager.AccountServiceLock.WaitOne();
                AccountManager.FacebookAuthenticationServiceLock.WaitOne();
                AccountManager.ResourcesLock.WaitOne();
                AccountManager.ConfigLock.WaitOne();
                AccountManager.PageNameResolverLock.WaitOne();
                tcs.TrySetResult(null);
            });
            return tcs.Task;
        }

        private static async Task RetrieveChinaUserId()
        {
            // Prefers a user id already in the vault. Otherwise it asks NoaIdService for the
            // signed-in account and stores its id and country for later starts. When that lookup
            // returns null, nothing is stored and waiting callers receive null.
            Model.Account chinaAccount;
            var chinaUserId = VaultService.Retrieve(VaultKeyChinaUserId);
            if (chinaUserId != null)
            {
                var userCountry = VaultService.Retrieve(VaultKeyChinaUserCountry) ?? DefaultUserCountry;
                chinaAccount = new Model.Account()
                {
                    UserId = chinaUserId,
                    UserCountry = userCountry
                };
            }
            else
            {
                if (_noaIdService == null)
                {
                    // Created lazily and kept for reuse on later calls.
                    _noaIdService = new NoaIdService();
                }

                chinaAccount = await _noaIdService.GetSignedInNoaAccount(CancellationToken.None);
                if (chinaAccount != null)
                {
                    VaultService.Add(VaultKeyChinaUserId, chinaAccount.UserId);
                    if (chinaAccount.UserCountry == null)
                    {
                        chinaAccount.UserCountry = DefaultUserCountry;
                    }
                    VaultService.Add(VaultKeyChinaUserCountry, chinaAccount.UserCountry);
                }
            }

            // TrySetResult keeps only the first result if this ever runs more than once.
            if (!_chinaAccountTcs.Task.IsCompleted)
            {
                _chinaAccountTcs.TrySetResult(chinaAccount);
            }
        }

        public static bool HandleStartupSilentSignInRefreshTokenExpired(RefreshTokenExpiredException exception, INavigate navigator)
        {
            // Shows sign-in with the account-state error only on the first silent sign-in
            // expiration; later expirations return true without navigating. A false result means
            // the sign-in page address did not resolve.
            if (exception.IsFirstSilentSignInTokenExpiration)
            {
                return ShowSignIn(displayAccountStateError: true, navigator: navigator);
            }

            return true;
        }

        public static bool HandleStartupSilentSignInRefreshTokenExpired(RefreshTokenExpiredException exception, NavigationService navigator)
        {
            // Same rule as the INavigate overload, for a page's NavigationService.
            if (exception.IsFirstSilentSignInTokenExpiration)
            {
                return ShowSignIn(displayAccountStateError: true, navigator: navigator);
            }

            return true;
        }

        public static bool ShowSignIn(bool displayAccountStateError, INavigate navigator)
        {
            return NavigateToPage(
                AccountPages.SignIn,
                navigator,
                queryString: GetSignInPageQuery(displayAccountStateError));
        }

        public static bool ShowSignIn(bool displayAccountStateError, NavigationService navigator)
        {
            return NavigateToPage(
                AccountPages.SignIn,
                navigator,
                queryString: GetSignInPageQuery(displayAccountStateError));
        }

        private static string GetSignInPageQuery(bool displayAccountStateError)
        {
            // Concatenating the bool gives "display_account_state_error=True". With false, the
            // empty string makes AddQueryString leave the address unchanged.
            if (displayAccountStateError)
            {
                return "display_account_state_error=" + true;
            }

            return "";
        }

        public static bool NavigateToPage(AccountPages page, INavigate navigator, string queryString = null)
        {
            // Resolves the page through PageNameResolver. A null address leaves the navigator
            // untouched and returns false; otherwise, for example, an address "p.xaml" and a query
            // "a=1" navigate to the relative URI "p.xaml?a=1".
            var url = PageNameResolver.GetAccountPageName(page);
            if (url != null)
            {
                url = AddQueryString(url, queryString);
                navigator.Navigate(new Uri(url, UriKind.Relative));
                return true;
            }

            return false;
        }

        public static bool NavigateToPage(AccountPages page, NavigationService navigator, string queryString = null)
        {
            // Mirror of the INavigate overload for a NavigationService.
            var url = PageNameResolver.GetAccountPageName(page);
            if (url != null)
            {
                url = AddQueryString(url, queryString);
                navigator.Navigate(new Uri(url, UriKind.Relative));
                return true;
            }

            return false;
        }

        private static string AddQueryString(string url, string queryPart)
        {
            // A null or empty query returns the address as is. Otherwise the two are joined with
            // '?', so "p.xaml" and "a=1" give "p.xaml?a=1".
            if (String.IsNullOrEmpty(queryPart))
            {
                return url;
            }
            return url + "?" + queryPart;
        }

        private static void CheckConfiguration(AccountConfiguration configuration)
        {
            // Throws on the first failing check, in this order. A null configuration fails with
            // NullReferenceException on the first property read.
            if (String.IsNullOrEmpty(configuration.ApplicationDisplayName))
            {
                throw new ArgumentException("You must supply a valid ApplicationDisplayName to Initialize()");
            }
            if (String.IsNullOrEmpty(configuration.ClientId))
            {
                throw new ArgumentException("You must supply a valid ClientId to Initialize()");
            }
            if (String.IsNullOrEmpty(configuration.ClientSecret))
            {
                throw new ArgumentException("You must supply a valid ClientSecret to Initialize()");
            }
            if (configuration.Environment == EnvironmentType.Unknown)
            {
                throw new ArgumentException("You must supply a valid Environment");
            }
        }

        private static void SubscribeToAccountEvents() 
        {
            // Runs inside the AccountService setter after its gate is signaled. Tos changes are
            // ignored, Meta changes show the popup with the event's token, and any other type
            // throws from the handler into the code that raised TermsChanged.
            AccountService.TermsChanged += (sender, ex) =>
                {
                    switch (ex.TermsType)
                    {
                        case TermsType.Tos:
                            break;
                        case TermsType.Meta:
                            OverlayManager.ShowNpnPopupCore(AccountService, ex.Token);
                            break;
                        default:
                            throw new Exception("Unknown term type when account service selects default language: " + ex.TermsType);
                    }
                };
        }
    }
}

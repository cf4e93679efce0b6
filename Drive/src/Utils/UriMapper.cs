/*
 * Maps each navigation URI before the page loads. When ProtocolManager finds a handler for the
 * URI, GetDefaultPageUri replaces the URI with a relative app page URI. Otherwise the URI passes
 * through unchanged. In both cases the result is stored as appModel.CurrentPageUri.
 * GetDefaultPageUri walks a fixed priority chain: parameter errors, device access, full disk, end
 * of life, sign-in, account state, the first-time-use steps, then view-specific pages, with
 * NavigationPage as the fallback. It then appends the parsed parameters as a query string unless
 * any were invalid.
 */
using System;
using System.Linq;
using Drive.Model;
using Drive.Model.Interfaces;
using Drive.Services.Interfaces;
using System.Windows.Navigation;
using HERE.Account;
using HERE.Account.Phone;
using Drive.ProtocolHandlers;
using System.Collections.Generic;

namespace Drive.Utils
{
    /// <summary>
    /// Maps URIs defined in the application code (itself) and external ones (protocols, etc.)
    /// </summary>
    public class UriMapper : UriMapperBase
    {
        private readonly IAppSettingsService appSettings;
        private readonly IApplicationModel appModel;
        private readonly IGuidanceSettingsService guidanceService;
        private readonly ILicenseService licenseService;
        private readonly IMyRouteAvailabilityService myRouteAvailability;

        /// <summary>
        /// Constructor
        /// </summary>
        internal UriMapper()
            : this(ApplicationContext.Services.AppSettings, ApplicationModel.Instance, ApplicationContext.Services.GuidanceSettings, ApplicationContext.Services.LicenseService, ApplicationContext.Services.MyRouteAvailability)
        {
        }

        /// <summary>
        /// Takes every dependency directly. The internal constructor fills them from the
        /// application-wide services.
        /// </summary>
        public UriMapper(IAppSettingsService appSettings, IApplicationModel appModel, IGuidanceSettingsService guidanceSettings, ILicenseService licenseService, IMyRouteAvailabilityService myRouteAvailability)
        {
            this.appSettings = appSettings;
            this.appModel = appModel;
            this.guidanceService = guidanceSettings;
            this.licenseService = licenseService;
            this.myRouteAvailability = myRouteAvailability;
        }
    
        /// <summary>
        /// Maps a Uri to another one
        /// </summary>
        /// <param name="uri">Uri to map</param>
        /// <returns>Mapped Uri</returns>
        public override System.Uri MapUri(System.Uri uri)
        {
            // The lookup uses the URI text exactly as given. A null handler means an ordinary page
            // URI.
            IProtocolHandler protocolHandler = ProtocolManager.GetProtocolHandler(uri.OriginalString);
            if (protocolHandler != null)
            {
                uri = GetDefaultPageUri(protocolHandler, uri);
            }

            // Recorded for mapped and unmapped URIs alike, after any redirect.
            appModel.CurrentPageUri = uri;

            return uri;
        }

        /// <summary>
        /// The order of the else-if chain is the priority: the first true condition picks the page,
        /// so an earlier blocker such as denied device access wins over any view parameter.
        /// </summary>
        public Uri GetDefaultPageUri(IProtocolHandler protocolHandler, Uri originalUri)
        {
            string rs;

            IDictionary<string,string> invalidParams;
            // Any is called on invalidParams below, so the handler has to set it to a collection,
            // even an empty one.
            IDictionary<string, string> parameters = protocolHandler.TryParseParameters(out invalidParams);
            if (invalidParams.Any())
            {
                // The error page gets only the rejected parameters as its query. The valid ones
                // are skipped by the check at the end.
                rs = "/Pages/ErrorPage.xaml";
                rs += invalidParams.ToQueryString();
            }
            else if (!LicenseHelper.IsDeviceAccessible(licenseService))
            {
                rs = "/Pages/DeviceAccessDeniedPage.xaml";
            }
            else if (appModel.AppInitializationState == AppInitializationState.ErrorDiskFull)
            {
                rs = "/Pages/DiskFullErrorPage.xaml";
            }
            else if (!AccountManager.FtuService.IsFirstTimeUse && AccountManager.EndOfLifeDatePassed && Environment.OSVersion.Version.Major == 10)
            {
                rs = AccountManager.PageNameResolver.GetAccountPageName(HERE.Account.AccountPages.MapsAndNavEndOfLifeMessage);
            }
            else if (AccountManager.FtuService.IsFirstTimeUse && !IsFacebookProtocol(parameters))
            {
                // The launch URI is stored on the resolver as the entry page before the sign-in
                // page is chosen.
                AccountManager.PageNameResolver.ApplicationEntryPage = originalUri.OriginalString;
                rs = AccountManager.PageNameResolver.GetAccountPageName(HERE.Account.AccountPages.SignIn);
                appSettings.FTUNavigationLicenseShown = true; //Do not play license on first boot (already shown by sign in page)
            }
            else if (IsFacebookProtocol(parameters))
            {
                rs = FacebookTargetUri(parameters);
            }
            else if(!appSettings.FTUNavigationLicenseShown)
            {
                rs = "/Pages/FTU/LicensePage.xaml";
            }
            else if (!appSettings.FTUVoiceDownloadDone)
            {
                rs = "/Pages/FTU/VoiceInstallationPage.xaml";
            }
            else if (guidanceService.NeedsWorkaroundVoiceUpdate)
            {
                rs = "/Pages/FTU/VoiceReinstallationPage.xaml";
            }
            else if (myRouteAvailability.IsSupported && !appSettings.MyRouteFTUIntroDone)
            {
                rs = "/Pages/FTU/MyRouteIntroPage.xaml";
            }
            else if (myRouteAvailability.IsSupported && !appSettings.MyRouteFTUSetupDone)
            {
                rs = "/Pages/FTU/MyRouteSetupPage.xaml";
            }
            else if (myRouteAvailability.IsSupported && appSettings.MyRouteFTUSetupDone && !appSettings.MyRouteFTUPinToStartDone)
            {
                rs = "/Pages/FTU/MyRoutePinToStartPage.xaml";
            }
            else if (parameters.ContainsKey("view") && parameters["view"] == "preview")
            {
                // The extra parameter reaches the page through the query string appended below, so
                // view=preview opens RoutePlannerPage.xaml with both parameters.
                parameters.Add("forceRouteCalculation", "true");
                rs = "/Pages/RoutePlannerPage.xaml";
            }
            else if (parameters.ContainsKey("view") && parameters["view"] == "myroute")
            {
                // The myroute view opens the commute list only when commuting can start, and the
                // error page otherwise.
                if (myRouteAvailability.CanStartCommuting)
                {
                    rs = "/Pages/CommuteListPage.xaml";
                }
                else
                {
                    rs = "/Pages/CommuteErrorPage.xaml";
                }
            }
            else if (parameters.ContainsKey("view") && parameters["view"] == "mycarlocation")
            {
                rs = "/Pages/MyCarLocationPage.xaml";
            }
            else
            {
                rs = "/Pages/NavigationPage.xaml";
            }

            // Applies to every branch but the error page, so account pages and the fallback also
            // receive the parsed parameters.
            if (!invalidParams.Any())
            {
                rs += parameters.ToQueryString();
            }

            return new Uri(rs, UriKind.Relative);
        }

        private bool IsFacebookProtocol(IDictionary<string, string> args)
        {
            // The match on "facebook" is exact and case-sensitive.
            return args.ContainsKey("view") && args["view"] == "facebook";
        }

        private string FacebookTargetUri(IDictionary<string, string> args)
        {
            // The only shown caller has already checked this, so the empty-string return isn't
            // reached from it.
            if (IsFacebookProtocol(args))
            {
                AuthenticationState state;
                AccountPages statePage = AccountPages.None;

                // The state must be present and parse as an AuthenticationState. A parsed value
                // outside the three mapped states makes GetPageFromState throw.
                if (args.ContainsKey("state") && Enum.TryParse(args["state"], out state))
                {
                    statePage = GetPageFromState(state);
                }

                string fbPage = AccountManager.PageNameResolver.GetAccountPageName(statePage);

                // If the state is missing or unparsed, statePage stays None. A null page then
                // sends the user to the default page (the entry page saved at sign-in is a launch
                // URI, no page).
                if (fbPage == null) fbPage = "/Pages/NavigationPage.xaml";

                return fbPage;
            }

            return String.Empty;
        }

        /// <summary>
        /// Maps three authentication states to account pages. Any other value throws an
        /// ArgumentException named "state", which propagates out of MapUri.
        /// </summary>
        private static AccountPages GetPageFromState(AuthenticationState state)
        {
            switch (state)
            {
                case AuthenticationState.FTU:
                    return HERE.Account.AccountPages.FacebookFtu;
                case AuthenticationState.SignIn:
                    return HERE.Account.AccountPages.SignIn;
                case AuthenticationState.SignUp:
                    return HERE.Account.AccountPages.FacebookLogin;
                default:
                    throw new ArgumentException("Invalid authentication state", "state");
            }
        }
    }
}

/*
 * Routes every request that arrives as "/Protocol?..." to an in-app page. A uriFragment parameter
 * holds an external app's link: ms- schemes go to MsProtocolProcessor, and other links are matched
 * by the major version in their host to one of the registered processors. Anything that cannot be
 * handled falls back to "/Map", flagged "unsupported" when the link asks for a newer version than
 * any processor offers. An encodedLaunchUri parameter carries an account sign-in return, and its
 * state value picks an account page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using static HERE.Account.Phone.AccountManager;
using HERE.Common;
using HERE.Account;
using CydeNo.Services;

namespace CydeNo.Navigation.Mapper.Protocol
{
    internal class ProtocolResolver
    {
        /// <summary>
        /// Matched by MajorVersion: V10ProtocolProcessor answers major 1, and V23ProtocolProcessor
        /// inherits major 2 from V20ProtocolProcessor. Every 2.x request therefore reaches
        /// V23ProtocolProcessor, which then filters its handlers by minor version.
        /// </summary>
        private readonly List<ProtocolProcessorBase> processors;

        public ProtocolResolver()
        {
            this.processors = new List<ProtocolProcessorBase>
            {
                new V10ProtocolProcessor(),
                new V23ProtocolProcessor()
            };
        }

        /// <summary>
        /// With OK, it opens the Marketplace details task so the user can update. With Cancel, it
        /// does nothing.
        /// </summary>
        public static void ShowUnsupportedVersionMessage()
        {
            MessageBoxResult result = MessageBox.Show(
                i18n.LocalizedResourceStrings.APPTOAPP_ERROR_NOTSUPPORTED_MESSAGE,
                i18n.LocalizedResourceStrings.COMMUNICATION_GENERAL_ERROR_CAPTION, MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.OK)
            {
                new Microsoft.Phone.Tasks.MarketplaceDetailTask().Show();
            }
        }

        /// <summary>
        /// Entry point for processing all incoming protocol requests.
        /// </summary>
        public Uri ProcessUri(Uri protocolUri)
        {
            // Addresses that are not protocol requests, and null, are returned unchanged so normal
            // navigation carries on. The prefix test ignores case.
            if (protocolUri == null || !protocolUri.OriginalString.StartsWith("/Protocol", StringComparison.InvariantCultureIgnoreCase))
            {
                return protocolUri;
            }

            Dictionary<string, string> query = protocolUri.ParseQueryString();

            // uriFragment is tested first, so a request that carries both parameters is treated as
            // a link and never as an account return.
            if (query.ContainsKey("uriFragment"))
            {
                return HandleUriFragment(query);
            }

            if (query.ContainsKey("encodedLaunchUri"))
            {
                return HandleEncodedLaunchUri(query);
            }

            return protocolUri;
        }

        /// <summary>
        /// Handles the encoded launch URI.
        /// This is needed for Facebook
        /// </summary>
        /// <param name="query">The query.</param>
        /// <returns>
        /// The uri which should be navigated to
        /// </returns>
        private static Uri HandleEncodedLaunchUri(IReadOnlyDictionary<string, string> query)
        {
            // A value that is not an absolute URI gives null instead of a page.
            string encodedUri = query["encodedLaunchUri"];
            if (!Uri.IsWellFormedUriString(encodedUri, UriKind.Absolute))
            {
                return null;
            }

            IReadOnlyDictionary<string, string> authenticationParams = encodedUri.ToUri().ParseParameters();

            AuthenticationState state;
            var page = AccountPages.None;
            // If state does not parse as an AuthenticationState, page stays None. If the page name
            // resolver then gives null, the entry page is used.
            if (Enum.TryParse(authenticationParams["state"], out state))
            {
                page = GetPageFromState(state);
            }
            string uri = PageNameResolver.GetAccountPageName(page);
            if (uri == null)
            {
                // Fall back to the application entry page
                uri = PageNameResolver.ApplicationEntryPage;
            }

            return uri.ToUri();
        }

        /// <summary>
        /// Gets the authentication parameters.
        /// </summary>
        /// <param name="facebookAuthenticationUri">The facebook authentication URI.</param>
        private static IReadOnlyDictionary<string, string> GetAuthenticationParameters(Uri facebookAuthenticationUri)
        {
            if (facebookAuthenticationUri != null && facebookAuthenticationUri.OriginalString.StartsWith("/Protocol?encodedLaunchUri="))
            {
                Uri decodedUri = facebookAuthenticationUri.ToString().Replace("/Protocol?encodedLaunchUri=", String.Empty).ToUri();
                if (decodedUri != null)
                {
                    return decodedUri.ParseParameters();
                }
            }

            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Gets the page from authentication state 
        /// </summary>
        /// <param name="state">The state.</param>
        private static AccountPages GetPageFromState(AuthenticationState state)
        {
            // Only Activating and SignedOut have pages. Any other state throws ArgumentException,
            // which ProcessUri does not catch.
            switch (state)
            {
                case AuthenticationState.Activating:
                    return AccountPages.Authentication;
                case AuthenticationState.SignedOut:
                    return AccountPages.Account;
                default:
                    throw new ArgumentException("Invalid authentication state", "state");
            }
        }

        /// <summary>
        /// Handles URIs that use the prefix /Protocol?uriFragment= 
        /// </summary>
        /// <param name="query">URI to handle</param>
        private Uri HandleUriFragment(IReadOnlyDictionary<string, string> query)
        {
            var customQueryParams = new Dictionary<string, string>();

            // A fragment that is not an absolute URI goes to "/Map" with no extra parameters and
            // no unsupported flag.
            if (!Uri.IsWellFormedUriString(query["uriFragment"], UriKind.Absolute))
            {
                return Helper.FormatQueryString(new Uri("/Map", UriKind.Relative), customQueryParams); //Go to main page
            }

            var ourUri = new Uri(query["uriFragment"], UriKind.Absolute);

            // An ms- link returns whatever MsProtocolProcessor gives, including null, and never
            // falls back to "/Map".
            if (ourUri.Scheme.StartsWith("ms-", StringComparison.InvariantCultureIgnoreCase))
            {
                return new MsProtocolProcessor().Handle(ourUri, null);
            }

            // The version comes from the host part of the link. When it has no value, the Where
            // filter drops every processor, so correctProcessor is null and the request goes down
            // the unsupported path.
            var requestedVersion = ProtocolVersion.Create(ourUri.Host);
            var correctProcessor = this.processors.Where(_ => requestedVersion.HasValue).FirstOrDefault(x => x.MajorVersion == requestedVersion.Value.Major);

            if (correctProcessor != null)
            {
                // A processor that throws, or returns null, is treated the same as no match. For
                // example, a places link whose placeHref is not absolute fails in
                // V10ProtocolProcessor.SignPlacesHref and ends at "/Map".
                try
                {
                    Uri processedUri = correctProcessor.Handle(ourUri, requestedVersion);

                    if (processedUri != null)
                    {
                        // Return the Uri we found (assuming it's not null)
                        return processedUri;
                    }
                }
                catch
                {
                    // Continue through and treat the request as unsupported
                }
            }

            // If we've reached here then it means we couldn't find the specific
            // URI scheme requested
            var maxCurrentVersion = this.processors.Max(p => p.GetVersion());

            // Prepare a message so that the UI can inform the user
            // that the application launching the maps application is out of date
            // and needs to be updated from the store

            if (ShowUpdateDialog(requestedVersion, maxCurrentVersion))
            {
                // The flag is set only when the link's version is newer than the highest
                // GetVersion() among the processors. An older or unparsable version still lands on
                // "/Map", but without the flag.
                customQueryParams.Add("unsupported", "true");
            }

            // Redirect to the main page with any extra query params
            return Helper.FormatQueryString(new Uri("/Map", UriKind.Relative), customQueryParams);
        }

        /// <summary>
        /// This only compares the versions and shows nothing itself. A request with no version
        /// always gives false.
        /// </summary>
        private static bool ShowUpdateDialog(ProtocolVersion? requestedVersion, Version currentVersion)
        {
            return requestedVersion.HasValue && requestedVersion.Value.ToVersion() > currentVersion;
        }
    }
}

/*
 * Redirects launch URIs to the first-time sign-in page when FtuService.IsFirstTimeUse is set or
 * the URI starts with "/Here.Account" in any letter case. Before redirecting, the requested URI is
 * stored as the entry page, unless it is the main page, and is carried in a new
 * FTUNavigationMessage set as the current message.
 */
using System;
using HERE.Account;
using static HERE.Account.Phone.AccountManager;
using CydeNo.Navigation.Mapper.Protocol;
using CydeNo.Services;

namespace CydeNo.Navigation.Mapper
{
    /// <summary>
    /// Received Navigate URIs and sends them to the needed pages/processes.
    /// </summary>
    public class HereAccountUriMapper : GenericUriMapper
    {
        protected override string AccessUri
        {
            get
            {
                return "/Here.Account";
            }
        }

        public override bool CanHandle(Uri uri)
        {
            var ftuLaunch = base.CanHandle(uri) || FtuService.IsFirstTimeUse;
            // A protocol launch with an encoded launch URI is never claimed here, even during
            // first-time use.
            return ftuLaunch && !uri.ToString().Contains("/Protocol?encodedLaunchUri=");
        }

        public override Uri MapUri(Uri uri)
        {
            if (!CanHandle(uri))
            {
                return uri;
            }

            if (uri.ToString().Contains("/HERE.Account"))
            {
                return uri;
            }

            // A main-page target gets a null backup, so the entry page keeps its previous value.
            // Any other URI is kept.
            var startupUriBackup = uri.ToString().Contains("/Main") ? null : uri;

            if (startupUriBackup != null)
            {
                PageNameResolver.ApplicationEntryPage = startupUriBackup.ToString();
            }

            NavigationMessage.Current = new FTUNavigationMessage(startupUriBackup);
            return new Uri(PageNameResolver.GetAccountPageName(AccountPages.FtuSignIn), UriKind.RelativeOrAbsolute);
        }
    }
}

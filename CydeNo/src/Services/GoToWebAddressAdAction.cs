/*
 * Opens the system web browser at the URL carried by an ad's call-to-action. The URI is built in
 * the constructor, so a value that is not an absolute URI throws a UriFormatException when the
 * action is created.
 */
using System;
using Microsoft.Phone.Tasks;
using CydeNo.Services.Dto.Ads;
using CydeNo.UIComponents.Ads;

namespace CydeNo.Services
{
    public class GoToWebAddressAdAction : AdAction
    {
        private readonly string actionWebUri;

        private readonly WebBrowserTask webBrowserTask;

        public GoToWebAddressAdAction(TeaserCallToActionResponse actionResponse)
            : base(actionResponse)
        {
            actionWebUri = actionResponse.Data;
            webBrowserTask = new WebBrowserTask { Uri = new Uri(actionWebUri, UriKind.Absolute) };
        }

        public override AdActionType ActionType
        {
            get { return AdActionType.Web; }
        }

        public override void Execute(AdActionPlacement placement)
        {
            // The browser opens first, then the base class handles the placement.
            webBrowserTask.Show();
            base.Execute(placement);
        }
    }
}

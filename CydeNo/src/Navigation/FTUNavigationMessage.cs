using System;

namespace CydeNo.Navigation
{
    /// <summary>
    /// Message of the first-time use: the link the app was started with, opened once the user
    /// has gone through the first-time pages (null: the map).
    /// </summary>
    public class FTUNavigationMessage : NavigationMessage
    {
        public FTUNavigationMessage(Uri proceedWithUri)
            : base(NavigationMessageType.ViewFTU)
        {
            ProceedWithUri = proceedWithUri;
        }

        public Uri ProceedWithUri { get; private set; }
    }
}

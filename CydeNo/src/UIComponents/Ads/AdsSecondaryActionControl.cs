using System;
using CydeNo.OneWorld;

namespace CydeNo.UIComponents.Ads
{
    /// <summary>
    /// The info bubble's extra button for an ad: its icon shows what the ad's call to action does.
    /// </summary>
    public class AdsSecondaryActionControl : SecondaryActionControl
    {
        private AdActionType actionType;

        /// <summary>
        /// What the ad's call to action does; setting it picks the icon.
        /// </summary>
        public AdActionType ActionType
        {
            get { return actionType; }
            set
            {
                actionType = value;
                IconUri = new Uri(string.Format("/CydeNo;component/Images/Ads/ad_action_{0}.png", value.ToString().ToLowerInvariant()), UriKind.Relative);
            }
        }
    }
}

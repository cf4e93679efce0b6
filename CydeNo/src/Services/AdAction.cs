/*
 * Models an ad call to action. Create picks a subclass from the response's event name, passing the
 * business name only to the directions action. Execute then requests the tracking link. If an
 * analytics service exists, it also fires an analytics event that maps the placement and the
 * subclass's action type to their analytics counterparts.
 */
using System;
using System.Net;
using CydeNo.Services.Dto.Ads;
using CydeNo.UIComponents.Ads;
using CydeNo.Services.Analytics;
using System.Collections.Generic;

namespace CydeNo.Services
{
    public abstract class AdAction
    {
        public abstract AdActionType ActionType { get; }

        /// <summary>
        /// Taken from the response at construction and requested on every Execute.
        /// </summary>
        private readonly string trackUrl;

        protected AdAction(TeaserCallToActionResponse actionResponse)
        {
            this.trackUrl = actionResponse.TrackUrl;
        }

        public static AdAction Create(TeaserCallToActionResponse action, string businessName)
        {
            // Only weburl, drive and call are known; any other event name, null included, throws
            // ArgumentOutOfRangeException.
            switch (action.Event)
            {
                case "weburl":
                    return new GoToWebAddressAdAction(action);

                case "drive":
                    return new GetDirectionsAdAction(action, businessName);

                case "call":
                    return new CallPhoneAdAction(action);

                default:
                    throw new ArgumentOutOfRangeException("action", "Unable to convert action.Event to specific action object");
            }
        }

        public virtual void Execute(AdActionPlacement placement)
        {
            // Track action activation
            var client = new WebClient();
            // Fire and forget: the response is never read. new Uri needs an absolute link, so a
            // relative or null tracking URL throws before any analytics runs.
            client.DownloadStringAsync(new Uri(this.trackUrl));

            // Triggers an Analytics event for Ad Action used
            if (AnalyticsService.Current != null)
            {
                AnalyticsService.AdActionPlacement adActionPlacement;
                // A placement with no analytics counterpart ends the method without an event, even
                // though the tracking request was already sent.
                switch (placement)
                {
                    case AdActionPlacement.InfoBubbleSecondaryAction:
                        adActionPlacement = AnalyticsService.AdActionPlacement.InfoBubbleSecondaryAction;
                        break;

                    case AdActionPlacement.MapTeaser:
                        adActionPlacement = AnalyticsService.AdActionPlacement.MapTeaser;
                        break;

                    case AdActionPlacement.ListTeaser:
                        adActionPlacement = AnalyticsService.AdActionPlacement.ListTeaser;
                        break;

                    case AdActionPlacement.PageTeaser:
                        adActionPlacement = AnalyticsService.AdActionPlacement.PageTeaser;
                        break;

                    default:
                        return;
                }

                AnalyticsService.AdActionType adActionType;
                // Likewise, an action type with no mapping skips the event.
                switch (this.ActionType)
                {
                    case AdActionType.Call:
                        adActionType = AnalyticsService.AdActionType.Call;
                        break;

                    case AdActionType.Web:
                        adActionType = AnalyticsService.AdActionType.Web;
                        break;

                    case AdActionType.Directions:
                        adActionType = AnalyticsService.AdActionType.Directions;
                        break;

                    default:
                        return;
                }

                // The event records the call-to-action activity together with the mapped action
                // type and placement.
                var eventParameters = new Dictionary<Object, object>
                {
                    {AnalyticsService.HACObjectKeys.Activity, AnalyticsService.HACActivity.AdCallToActionFired},
                    {AnalyticsService.HACLogParameters.AdActionType, adActionType},
                    {AnalyticsService.HACLogParameters.AdActionPlacement, adActionPlacement                    }
                };

                AnalyticsService.Current.FireAnalyticsEvent(this, new Events.AnalyticsEventArgs(eventParameters));
            }
        }
    }
}

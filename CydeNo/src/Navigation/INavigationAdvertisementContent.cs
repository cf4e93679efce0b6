/*
 * Groups a page's ad state into three read-write properties: the map teaser state, the teaser
 * offer data and an impression-tracking flag.
 */
namespace CydeNo.Navigation
{
    using CydeNo.Services.Dto.Ads;
    using CydeNo.UIComponents.Ads;

    public interface INavigationAdvertisementContent
    {
        MapTeaserState MapTeaserState { get; set; }
        TeaserOfferResponse AdvertisementData { get; set; }
        bool ImpressionTrackingToSend { get; set; }
    }
}

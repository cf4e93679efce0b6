namespace CydeNo.Services.Entities.Ads
{
    /// <summary>
    /// Search type that was used to get the advertisement content.
    /// </summary>
    public enum SearchType
    {
        NearbySearch,
        TextSearch
    }
}

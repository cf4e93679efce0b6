/*
 * Day and Night are aliases of Light and Dark, so each pair compares equal.
 */
namespace CydeNo.UIComponents.Ads
{
    public enum MapTeaserTheme
    {
        Light,
        Dark,
        Day = Light,
        Night = Dark,
    }
}

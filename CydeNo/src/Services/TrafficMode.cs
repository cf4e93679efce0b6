/*
 * Two traffic modes, where TileSource is zero and the default.
 */
namespace CydeNo.Services
{
    public enum TrafficMode
    {
        TileSource,
        MOS
    }
}

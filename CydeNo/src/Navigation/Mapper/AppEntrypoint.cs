/*
 * Each entry point is a single bit, so values can be OR-combined, and None is zero.
 */
namespace CydeNo.Navigation.Mapper
{
    public enum AppEntrypoint
    {
        None = 0,
        Main = 1 << 0,
        Tile = 1 << 1,
        AppConnect = 1 << 2,
        Protocol = 1 << 3
    }
}

/*
 * Marks where a map object tap came from; no member is 0, so an unset value matches neither.
 */
namespace CydeNo.OneWorld.Entities
{
    internal enum MapObjectTapOrigin
    {
        Map = 1,
        LiveSight = 2
    }
}

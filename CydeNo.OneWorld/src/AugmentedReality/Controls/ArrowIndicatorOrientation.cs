/*
 * Names the two sides an arrow indicator can face.
 */
namespace CydeNo.OneWorld.AugmentedReality.Controls
{
    internal enum ArrowIndicatorOrientation
    {
        Left,
        Right
    }
}

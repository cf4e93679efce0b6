/*
 * Lists four visibility choices for an arrow indicator, numbered 0 to 3.
 */
namespace CydeNo.OneWorld.AugmentedReality.Controls
{
    internal enum ArrowIndicatorVisibility
    {
        VisibleOutOfView,
        HiddenInView,
        Hidden,
        Visible
    }
}

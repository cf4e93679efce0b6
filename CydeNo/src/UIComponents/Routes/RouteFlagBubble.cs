/*
 * Declares a PositionBubble subtype that adds only a parameterless constructor.
 */
using CydeNo.OneWorld;

namespace CydeNo.UIComponents.Routes
{
    public class RouteFlagBubble : PositionBubble
    {
        public RouteFlagBubble()
        {

        }
    }
}

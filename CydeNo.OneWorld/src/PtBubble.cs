/*
 * Subclasses PositionBubble with nothing added; construction runs the base constructor, which
 * calls InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;

namespace CydeNo.OneWorld
{
    public class PtBubble : PositionBubble
    {
        public PtBubble()
        {
        }
    }
}

/*
 * Subclasses RevGeoBubble without adding members, so all behavior and setup come from the base.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;

namespace CydeNo.OneWorld
{
    public class MyPositionBubble : RevGeoBubble
    {
        public MyPositionBubble()
        {
        }
    }
}

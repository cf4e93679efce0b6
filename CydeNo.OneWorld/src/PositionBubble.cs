/*
 * A bubble built on InfoBubbleBase whose constructor only runs InitializeComponent to build its
 * content.
 */
using System.Windows;
using System.Windows.Controls;

namespace CydeNo.OneWorld
{
    public partial class PositionBubble : InfoBubbleBase
    {
        public PositionBubble()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for an info bubble variant that only loads its XAML layout.
 */
using System.Windows.Controls;
using System.Windows;

namespace CydeNo.OneWorld
{
    public partial class IconBubble : InfoBubbleBase
    {
        public IconBubble()
        {
            this.InitializeComponent();
        }
    }
}

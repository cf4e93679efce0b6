/*
 * Code-behind for the place info bubble; construction only loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace CydeNo.OneWorld
{
    public partial class PlaceBubble : InfoBubbleBase
    {
        public PlaceBubble()
        {
            this.InitializeComponent();
        }
    }
}

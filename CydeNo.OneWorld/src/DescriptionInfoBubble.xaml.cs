/*
 * Code-behind that builds this bubble's visual tree from its XAML markup.
 */
using System.Windows.Controls;

namespace CydeNo.OneWorld
{
    public partial class DescriptionInfoBubble : InfoBubbleBase
    {
        public DescriptionInfoBubble()
        {
            InitializeComponent();
        }
    }
}

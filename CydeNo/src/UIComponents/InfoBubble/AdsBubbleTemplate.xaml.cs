/*
 * Code-behind for the info bubble that AdsInfoBubbleData is shown with.
 */
using System.Windows;
using System.Windows.Controls;
using CydeNo.OneWorld;

namespace CydeNo.UIComponents.InfoBubble
{
	public partial class AdsBubbleTemplate : InfoBubbleBase
    {
		public AdsBubbleTemplate()
        {
            InitializeComponent();
        }
    }
}

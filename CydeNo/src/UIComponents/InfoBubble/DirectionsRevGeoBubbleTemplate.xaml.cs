/*
 * Code-behind for an info bubble template derived from InfoBubbleBase, whose constructor only
 * loads the XAML-defined layout.
 */
using CydeNo.OneWorld;
using CydeNo.UIComponents.InfoBubble.Data;
using System.Device.Location;
using System.Windows;
using System.Windows.Controls;

namespace CydeNo.UIComponents.InfoBubble
{
    public partial class DirectionsRevGeoBubbleTemplate : InfoBubbleBase
    {
        public DirectionsRevGeoBubbleTemplate()
        {
            // Named elements from the XAML are not set before this call.
            this.InitializeComponent();
        }
    }
}

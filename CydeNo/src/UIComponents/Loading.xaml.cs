/*
 * User control with no code-behind logic beyond loading its XAML.
 */
using System.Windows.Controls;

namespace CydeNo.UIComponents
{
    public partial class Loading : UserControl
    {
        public Loading()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for an application page implementing IDiskFullErrorPage; its constructor only loads
 * the XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace Drive.Pages
{
    public partial class DiskFullErrorPage : Drive.FrameworkExtensions.ApplicationPage, Drive.Pages.Interfaces.IDiskFullErrorPage
    {
        public DiskFullErrorPage()
        {
            InitializeComponent();
        }
    }
}

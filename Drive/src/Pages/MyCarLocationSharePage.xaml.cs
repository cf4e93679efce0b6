/*
 * Forwards the interface's email and SMS events straight to the Click events of two menu items, so
 * subscribers attach to the controls themselves and no handler list is kept here.
 */
using System.Windows;
using Drive.Pages.Interfaces;

namespace Drive.Pages
{
    public partial class MyCarLocationSharePage : IMyCarLocationSharePage
    {
        public MyCarLocationSharePage()
        {
            InitializeComponent();
        }

        public event RoutedEventHandler ViaEmailClick
        {
            add { this.ViaEmailItem.Click += value; }
            remove { this.ViaEmailItem.Click -= value; }
        }

        public event RoutedEventHandler ViaSmsClick
        {
            add { this.ViaSmsItem.Click += value; }
            remove { this.ViaSmsItem.Click -= value; }
        }
    }
}

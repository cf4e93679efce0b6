/*
 * Forwards the notices page's two hyperlink clicks, its scroll container and a go-online prompt to
 * code that sees the page only through INoticesPage.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Drive.Controls;
using Drive.FrameworkExtensions;
using Drive.Pages.Interfaces;
using Drive.Utils;
using Drive.Common;
using Drive.Common.Assets.i18n;
using Microsoft.Phone.Controls;

namespace Drive.Pages
{
    public partial class NoticesPage : ApplicationPage, INoticesPage
    {
        /// <summary>
        /// Each accessor adds or removes the handler on the hyperlink itself, and the page stores
        /// no handlers of its own.
        /// </summary>
        public event RoutedEventHandler SuppliersClick
        {
            add { SupplierNoticesHyperlink.Click += value; }
            remove { SupplierNoticesHyperlink.Click -= value; }
        }
        public event RoutedEventHandler OpenSourceClick
        {
            add { OpenSourceNoticesHyperlink.Click += value; }
            remove { OpenSourceNoticesHyperlink.Click -= value; }
        }
        public ScrollableContainer PageScrollableContainer { get { return ScrollableContainer; } }

        public NoticesPage()
        {
            // Creates the hyperlink fields, so the events can only be subscribed after this call.
            this.InitializeComponent();
        }

        public void ShowGoOnlineDialog(Action proceedAction)
        {
            CommonDialogHelper.ShowGoOnlineDialog(StringResources.wp7_drive_go_online_to_open_internet_dlg, proceedAction, this);
        }
    }
}

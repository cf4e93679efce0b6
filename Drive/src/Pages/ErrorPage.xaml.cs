/*
 * Reports bad navigation parameters. When the page is navigated to, it lists every query-string
 * key and value in a one-button dialog, and closing that dialog sends the user to the default page
 * with the back stack emptied.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace Drive.Pages
{
    using Drive.Common.Assets.i18n;
    using Drive.FrameworkExtensions;

    public partial class ErrorPage : ApplicationPage
    {
        public ErrorPage()
        {
            InitializeComponent();

            NavigatedTo += OnNavigatedTo;
        }

        void OnNavigatedTo(object sender, NavigationEventArgs e)
        {
            var message = "Parameters are incorrect:";
            var format = "\n{0}\n {1}\n";

            // A query of a=1 yields "Parameters are incorrect:" followed by "\na\n 1\n"; with no
            // parameters, only the heading is shown.
            foreach (var pair in this.NavigationContext.QueryString)
            {
                message += String.Format(format, pair.Key, pair.Value);    
            }
            
            var dialog = new Dialog
                {
                    Description = message,
                    FirstButtonText = StringResources.wp7_drive_ok_btn_short,
                    CloseCallback = (param) =>
                        {
                            NavigationHelper.Navigate("_default");
                            // Clearing the back stack after navigating keeps Back from returning
                            // to this error page.
                            NavigationHelper.RemoveAllBackEntries();
                        }
                };

            Deferred.Execute(() => dialog.Show(this), 0);
        }
    }
}

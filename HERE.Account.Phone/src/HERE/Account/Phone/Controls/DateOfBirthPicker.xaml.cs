/*
 * Date picker page that, on each navigation to it, sets its header to the localized date-of-birth
 * label before the base picker handling runs.
 */
using HERE.Account.Phone.i18n;
using Microsoft.Phone.Controls;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace HERE.Account.Phone.Controls
{
    public partial class DateOfBirthPicker : DatePickerPage
    {
        public DateOfBirthPicker()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            var headerTitle = FindName("HeaderTitle") as TextBlock;

            // FindName gives null for a missing element and the cast gives null for a
            // non-TextBlock, so either way the header is left as it was.
            if (headerTitle != null)
            {
                headerTitle.Text = AppResources.win_signup_label_dateofbirth;
            }

            base.OnNavigatedTo(e);
        }
    }
}

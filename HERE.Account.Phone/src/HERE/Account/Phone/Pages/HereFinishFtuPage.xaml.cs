/*
 * Builds the FinishFtuViewModel for the finish page and calls its Loaded method after the base
 * page has loaded.
 */
using System.Windows;
using Microsoft.Phone.Controls;
using HERE.Account.Phone.Controls;
using HERE.Account.ViewModels;


namespace HERE.Account.Phone.Pages
{
    public partial class HereFinishFtuPage : AccountBasePage
    {
        public HereFinishFtuPage()
        {
            InitializeComponent();
        }


        protected override AccountViewModel CreateViewModel()
        {
            return new FinishFtuViewModel(AccountManager.AnalyticsService, AccountManager.FtuService, AccountManager.TextService, AccountManager.PageNameResolver);
        }
        protected override void OnLoaded(object sender, RoutedEventArgs e)
        {
            base.OnLoaded(sender, e);

            // This reads the ViewModel property rather than DataContext. If it is null or not a
            // FinishFtuViewModel, Loaded is skipped.
            FinishFtuViewModel viewModel = ViewModel as FinishFtuViewModel;
            if (viewModel != null)
            {
                viewModel.Loaded();
            }
        }
    }
}

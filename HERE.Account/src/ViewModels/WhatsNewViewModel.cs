/*
 * Backs a page whose only command ends the FTU flow and then clears the account navigation stack.
 */
using System.Windows.Input;
using HERE.Account.Implementation;
using HERE.Analytics;
using HERE.Account.Common;
using HERE.Common;

namespace HERE.Account.ViewModels
{
    public class WhatsNewViewModel : AccountViewModel
    {
        public WhatsNewViewModel(IAnalyticsService analyticsService, IFtuService ftuService,
            TextService textService, IPageNameResolver pageNameResolver) :
                base(analyticsService, ftuService, textService, pageNameResolver)
        {
            NextCommand = new DelegateCommand(_ =>
            {
                FinishFtu();
                AccountNavigator.ClearStack();
            });

        }

        public ICommand NextCommand { get; private set; }
    }
}

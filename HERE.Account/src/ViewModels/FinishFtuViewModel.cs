/*
 * When its page loads, calls the inherited FinishFtu and then clears AccountNavigator's stack.
 */
using HERE.Account.Common;
using HERE.Account.Implementation;
using HERE.Analytics;

namespace HERE.Account.ViewModels
{
    public class FinishFtuViewModel : AccountViewModel
    {
        public FinishFtuViewModel(IAnalyticsService analyticsService, IFtuService ftuService, TextService textService, IPageNameResolver pageNameResolver)
            : base(analyticsService, ftuService, textService, pageNameResolver)
        {
        }

        public void Loaded()
        {
            FinishFtu();
            // Runs after FinishFtu, so the stack is cleared only if that call returns without
            // throwing.
            AccountNavigator.ClearStack();
        }
    }
}

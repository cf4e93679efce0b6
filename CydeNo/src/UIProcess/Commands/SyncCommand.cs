using HERE.Account;
using CydeNo.Services;
using CydeNo.UIComponents.Helper;
using CydeNo.UIProcess.ViewModels;

namespace CydeNo.UIProcess.Commands
{
    /// <summary>
    /// Represents commands which initiates and starts a synchronization for the user's data. The sync includes collections and their favorites.
    /// </summary>
    internal class SyncCommand : BaseCommand
    {
        private readonly CollectionsViewModel model;
        private readonly IAccountService account;

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncCommand"/> class.
        /// </summary>
        /// <param name="model">The collections view model.</param>
        /// <param name="account">The account service.</param>
        public SyncCommand(CollectionsViewModel model, IAccountService account)
        {
            this.model = model;
            this.account = account;
        }

        /// <summary>
        /// Determines the method to be called when this command is invoked.
        /// </summary>
        /// <param name="parameter">Data used by the command.</param>
        public override void Execute(object parameter)
        {
            // The network check runs before the guards, so it happens even when the command then
            // returns early.
            var communicationFailure = CommunicationHelper.CheckNetworkAvailability(true);
            // Check whether the view model or the HERE account are null, or whether a sync has already been 
            // started, in which case we don't start a further sync. 
            if (this.model == null || this.model.IsSyncing || this.account == null)
            {
                return;
            }

            // Check whether the network is not available, and if so, show an error message.
            if (communicationFailure != CommunicationFailReason.None)
            {
                ErrorHelper.ShowErrorMessage(new CommunicationFailure(communicationFailure));
                return;
            }

            // If the user is not signed-in, show the signin page.
            // The HERE Account sign-in task does not provide a method to check whether one is signed-in 
            // but the optin token has expired. In such case, the user is redirected to a sign-in page, 
            // although she actually is signed-in.
            if (!this.account.IsSignedInWithValidToken)
            {
                // The flag tells the sign-in flow whether an account already exists, i.e. the user
                // is signed in but the token is no longer valid.
                this.model.NavigateToSignIn(this.account.SignedInAccount != null);
                return;             
            }            

            // Both flags are set before starting, so a second invocation during the sync is
            // rejected by the IsSyncing guard above.
            this.model.IsSyncing = true;
            this.model.IsManualSync = true;
            // Collections are included in this user-started sync.
            ScbeService.Current.Synchronize(ignoreAutoSyncProperty: true);
        }
    }
}

/*
 * Deletes a collection after user confirmation. The target is the command parameter, or the view
 * model's current collection when none is passed. The user confirms once, and confirms again when
 * some favorite belongs to only one collection. The manager then removes the collection and its
 * favorites asynchronously. On success the view model's selection is cleared, and a sync check
 * follows every attempted removal.
 */
using System.Linq;
using CydeNo.Services;
using CydeNo.Services.Entities;
using CydeNo.UIComponents;
using CydeNo.UIProcess.ViewModels;
using CydeNo.i18n;

namespace CydeNo.UIProcess.Commands
{
    internal class DeleteCollectionCommand : BaseCommand
    {
        /// <summary>
        /// Optional; when null, the command only works on a Collection passed as the parameter.
        /// </summary>
        private readonly ICollectionsViewModel model;
        private readonly IScbeManager scbeManager;
        private readonly IMessageBox messageBox; 

        public DeleteCollectionCommand(IScbeManager scbeManager, IMessageBox messageBox, ICollectionsViewModel model = null)
        {
            this.scbeManager = scbeManager;
            this.messageBox = messageBox;
            this.model = model;
        }

        public override async void Execute(object parameter)
        {
            // A Collection parameter takes precedence over the model's current collection; any
            // other parameter falls back to the model.
            var collection = parameter as Collection ?? (this.model == null ? null : this.model.CurrentCollection);
            if (collection == null)
            {
                return;
            }

            var resultDialog = this.messageBox.Show(LocalizedResourceStrings.DIALOG_DELETECOLLECTION_MESSAGE, LocalizedResourceStrings.DIALOG_DELETECOLLECTION_TITLE, System.Windows.MessageBoxButton.OKCancel);
            if (resultDialog == System.Windows.MessageBoxResult.Cancel)
            {
                return;
            }

            var favorites = scbeManager.GetAllFavoritesForCollection(collection);
            // True when any favorite has exactly one collection, so it would be lost together with
            // this one and needs the second confirmation. A null favorites list, or null
            // Collections on a favorite, counts as false.
            bool isFavoritesUniqueToCollection = favorites != null ? favorites.Any(sr => sr.Collections != null && sr.Collections.Count() == 1) : false;
            if (isFavoritesUniqueToCollection)
            {
                var uniqueFavoritesDeleteDialog = this.messageBox.Show(LocalizedResourceStrings.DIALOG_DELETECOLLECTION_AREYOUSURE_MESSAGE, LocalizedResourceStrings.DIALOG_DELETECOLLECTION_TITLE, System.Windows.MessageBoxButton.OKCancel);
                if (uniqueFavoritesDeleteDialog == System.Windows.MessageBoxResult.Cancel)
                {
                    return;
                }
            }

            var response = await scbeManager.RemoveCollectionAndHandleFavoritesAsync(collection, true);
            // A null response counts as a failure, so CurrentCollection stays selected, but the
            // sync check below still runs.
            if (response != null && !response.Failed)
            {
                if (this.model != null && this.model.CurrentCollection != null)
                {
                    this.model.CurrentCollection = null;
                }
            }

            // Trigger a SCBE sync in response to a SCBE delete collection operation.
            Services.ScbeService.Current.CheckIfSyncPossible();
        }
    }
}

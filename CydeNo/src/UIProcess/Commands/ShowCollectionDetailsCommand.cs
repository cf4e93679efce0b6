using CydeNo.Services.Entities;
using CydeNo.UIProcess.ViewModels;

namespace CydeNo.UIProcess.Commands
{
    /// <summary>
    /// Represents commands which shows the collection details of the collections view model or the given collection as the parameter of the command.
    /// </summary>
    internal class ShowCollectionDetailsCommand : BaseCommand
    {        
        private readonly CollectionsViewModel model;

        /// <summary>
        /// Initializes a new instance of the <see cref="ShowCollectionDetailsCommand"/> class.
        /// </summary>
        /// <param name="model">The collections view model.</param>
        internal ShowCollectionDetailsCommand(CollectionsViewModel model)
        {
            this.model = model;
        }

        /// <summary>
        /// Determines the method to be called when this command is invoked.
        /// </summary>
        /// <param name="parameter">Data used by the command.</param>
        public override void Execute(object parameter)
        {
            var collection = parameter as Collection;
            // Requires both a Collection parameter and a view model; unlike the other commands
            // there is no fallback to the current collection.
            if (collection == null || this.model == null)
            {
                return;
            }

            // Selecting the collection on the view model is what shows its details.
            this.model.CurrentCollection = collection;
        }
    }
}

using CydeNo.Common;
using CydeNo.Navigation;
using CydeNo.Services;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents;
using CydeNo.UIProcess.ViewModels;
using System;
using System.Device.Location;

namespace CydeNo.UIProcess.Commands
{
    // This command is responsible for loading nearby content when nearby content changes take place.
    // It raises the 'Executed' event to notify the listeners regarding the event.
    //
    // This command executes against two different scenarios; one that corresponds to the initial
    // execution when the page is populating content and the second one when the page is refreshing
    // content. 
    //
    // When the page is refreshing content, the following actions take place:
    //
    //  1. Cached category is kept in memory
    //  2. Observers are notified for 'Executed' event
    //  3. Update the data with the new values
    //  4. Perform actual update of data
    //
    // Notes: timing is important in some of the tasks. Partial rending of data will occur for
    //        4 if it is performs prior 3.
    //
    internal class RefreshNearbyContentCommand : BaseCommand
    {
        /// <summary>
        /// Held weakly so that this command does not keep the view model alive after its page is
        /// gone.
        /// </summary>
        private readonly WeakReference<NearbyViewModel> nearbyModel;

        public event EventHandler Executed;

        public RefreshNearbyContentCommand(NearbyViewModel model)
        {
            nearbyModel = new WeakReference<NearbyViewModel>(model);
        }

        public override void Execute(object parameter)
        {
            ExploreResult category = parameter as ExploreResult;
            NearbyViewModel model;

            // If the view model has already been collected, the command does nothing.
            if (nearbyModel.TryGetTarget(out model))
            {
                // 1. Cached category remains in memory
                var previousCategory = model.ExploreCategory;

                // Update origin to new position
                if (category != null)
                {
                    model.ExploreCategory = category;
                }
                else
                {
                    // A null parameter means a page load, so the origin is reset to the current
                    // map center instead of changing the category.
                    Place place = new Place();    // Force this when we are coming from a page load where parameter is null
                    place.Location = MapService.Current.MapControl.Center;
                    model.Origin = place;
                }

                // 2. Observers are notified
                if (Executed != null)
                {
                    // Listeners must run before the data is cached and reloaded, or partial
                    // rendering occurs.
                    Executed(this, EventArgs.Empty);
                }

                // 3. Update data
                model.CachePreviousNearby(previousCategory);

                // 4. In AR map mode request the LiveSight places; otherwise load nearby
                // content for the current view bounds
                if (model.InArMapMode)
                {
                    model.RequestLiveSightPlaces();
                }
                else
                {
                    model.LoadNearby(MapService.Current.MapControl.GetViewGeoBounds());
                }
            }
        }
    }
}

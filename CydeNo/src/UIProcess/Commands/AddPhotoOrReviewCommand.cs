using CydeNo.Navigation;
using CydeNo.UIProcess.ViewModels;
using System;
using System.Windows;

namespace CydeNo.UIProcess.Commands
{
    // This command opens the page that uploads a photo (parameter "photo") or the one that adds a
    // review of the shown place; the page gets the place's create link
    internal class AddPhotoOrReviewCommand : BaseCommand
    {
        private readonly PlacesViewModel model;

        public AddPhotoOrReviewCommand(PlacesViewModel model)
        {
            this.model = model;
        }

        public override void Execute(object parameter)
        {
            var place = model != null ? model.Place : null;
            if (place == null)
            {
                return;
            }

            bool photo = "photo".Equals(parameter as string, StringComparison.OrdinalIgnoreCase);
            var create = photo ? (place.Images != null ? place.Images.Create : null) : (place.Reviews != null ? place.Reviews.Create : null);
            if (create == null || string.IsNullOrEmpty(create.Href))
            {
                return;
            }

            NavigationMessage.Current = new NavigationMessage(photo ? NavigationMessageType.UploadPhoto : NavigationMessageType.AddReview, create.Href);
            Application.Current.Navigate(new Uri(photo ? ConfirmPhotoUploadPage.PageUrl : AddReviewPage.PageUrl, UriKind.Relative));
        }
    }
}

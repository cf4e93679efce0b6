/*
 * Opens the guide page for a tapped editorial, review or owner teaser of the current place. The
 * constructor subscribes to the view model's Loaded event, and CanExecute reports IsLoaded.
 * Execute picks an index and a source tag. It then stores the place, the index and, for the teaser
 * only, the TeaserContent in NavigationMessage.Current before navigating.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using CydeNo.Commands;
using CydeNo.Controls;
using CydeNo.Navigation;
using CydeNo.Positioning.Helpers;
using CydeNo.Services.Entities.Place;
using CydeNo.UIProcess.ViewModels;
using CydeNo.UIComponents.Controls;
using CydeNo.UIComponents.Helper;
using CydeNo.Localization;
using System.Device.Location;
using CydeNo.Positioning.Controls;

using CydeNo.Services;
using Windows.Storage;
using Windows.Storage.Streams;
using CydeNo.Platform;
using System.ComponentModel;
using CydeNo.UIProcess.Views;
using CydeNo.UIProcess.Attributes;

namespace CydeNo.UIProcess.Commands
{
    internal class ViewFullTeaser : BaseCommand
    {
        private readonly PlacesViewModel viewModel;

        public ViewFullTeaser(PlacesViewModel model)
        {
            this.viewModel = model;
            // The constructor dereferences model, so a null model throws here.
            this.viewModel.Loaded += OnLoaded;
        }

        public override bool CanExecute(object parameter)
        {
            return viewModel.IsLoaded;
        }

        public override void Execute(object parameter)
        {
            var index = -1;
            var source = string.Empty;
            var content = parameter as EditorialContent;
            var model = viewModel;

            if (model == null || model.Place == null || parameter == null)
            {
                return;
            }

            // The teaser is recognised by equal Description text. Any editorial with the same
            // description as the teaser therefore takes this path with index 0.
            if (model.TeaserByOwner && model.TeaserContent != null
                && content != null
                && model.TeaserContent.Description == content.Description)
            {
                index = 0;
                source = "primeplace";
            }
            else if (parameter.GetType() == typeof(EditorialContent)
                && model.Place.Editorials != null)
            {
                index = Array.IndexOf(viewModel.Place.Editorials.Items, content);
                source = typeof(EditorialContent).ToString();
            }
            else if (parameter.GetType() == typeof(ReviewContent)
                && model.Place.Reviews != null)
            {
                // The item is looked up by reference in the place's review array.
                index = Array.IndexOf(model.Place.Reviews.Items, content);
                source = typeof(ReviewContent).ToString();
            }

            // Index stays -1 when no branch matched or the item is not in its array, so nothing is
            // navigated.
            if (index == -1)
            {
                return;
            }
            
            // Set up the payload message
            NavigationMessage.Current = new GuideNavigationMessage(model.Place, 
                index, 
                source == "primeplace" ? model.TeaserContent : null);

            var url = String.Format("/CydeNo;component/UIProcess/GuidePage.xaml");

            Application.Current.Navigate(new Uri(url, UriKind.Relative));
        }

        /// <summary>
        /// Handles the view model's Loaded event by calling the base class CanExecute with true;
        /// its result is discarded.
        /// </summary>
        private void OnLoaded(object sender, EventArgs e)
        {
            base.CanExecute(true);
        }
    }
}

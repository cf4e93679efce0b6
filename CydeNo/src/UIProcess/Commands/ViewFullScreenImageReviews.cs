/*
 * Opens the full-screen image page at the image passed as the command parameter. It looks that
 * image up in the places view model's Images and passes a copy of the list and its position
 * through NavigationMessage.Current.
 */
using System;
using CydeNo.UIComponents.Helper.Validation;
using CydeNo.Services.Exceptions;
using CydeNo.UIComponents.Helper;
using CydeNo.UIProcess.Controls;
using CydeNo.UIProcess.ViewModels;
using CydeNo.Services.Entities.Place;
using CydeNo.Navigation;
using System.Windows;
using CydeNo.Utils;
using CydeNo.OneWorld;
using System.Globalization;
using System.Linq;

namespace CydeNo.UIProcess.Commands
{
    class ViewFullScreenImageReviews : BaseCommand
    {
        private readonly PlacesViewModel viewModel;

        public ViewFullScreenImageReviews(PlacesViewModel model)
        {
            viewModel = model;
        }

        public override void Execute(object parameter)
        {
            // A parameter that is not an ImageContent becomes null here.
            ImageContent clickedElement = parameter as ImageContent;
            if (viewModel == null || viewModel.Images == null)
            
            {
                return;
            }

            int index = viewModel.Images.IndexOf(clickedElement);
            // IndexOf gives -1 when the element is not in Images, and then nothing happens.
            if (index <= -1)
            {
                return;
            }

            // ToArray copies Images into a new array, so the page gets a snapshot in which index
            // points at the chosen image.
            NavigationMessage.Current = new MediaNavigationMessage(viewModel.Images.ToArray(), index);
            Application.Current.Navigate(new Uri(string.Format(CultureInfo.InvariantCulture, "/CydeNo;component/UIProcess/FullScreenImagePage.xaml"), UriKind.RelativeOrAbsolute));
        }
    }
}

/*
 * Opens the full-screen image viewer for a tapped image, using either a fixed image array or
 * images gathered from a places view model. Execute matches the tapped image to the array by Href,
 * turning it into an index. It stores the array and index in NavigationMessage.Current before it
 * calls Navigate. When the command was built from a view model, the array comes from
 * GetSupplierImages. That array is kept in the images field, so later executions reuse the first
 * array found.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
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
using System.Linq;
using CydeNo.Positioning.Controls;

using CydeNo.Services;
using Windows.Storage;
using Windows.Storage.Streams;
using CydeNo.Platform;
using CydeNo.UIProcess.Views;
using CydeNo.UIProcess.Attributes;

namespace CydeNo.UIProcess.Commands
{
    internal class ViewFullScreenImage : BaseCommand
    {
        private readonly PlacesViewModel viewModel;
        private ImageContent[] images;

        public ViewFullScreenImage(PlacesViewModel model)
        {
            this.viewModel = model;
        }

        public ViewFullScreenImage(ImageContent[] images)
        {
            this.images = images;
        }

        public override void Execute(object parameter)
        {
            ImageContent image = parameter as ImageContent;

            // With neither source set, or a parameter that is not an ImageContent, the command
            // does nothing.
            if ((images == null
                && viewModel == null)
                || image == null)
            {
                return;
            }

            images = images ?? GetSupplierImages(image);
            if (images == null || images.Length == 0)
            {
                return;
            }

            // Matching is by Href rather than by reference, so an equal image from another list
            // still resolves. For example, if images[2].Href equals image.Href, index becomes 2.
            // With duplicate Hrefs the first one wins.
            var clicked = images.FirstOrDefault((im) => im.Href.Equals(image.Href));
            var index = Array.IndexOf(images, clicked);

            // No image with that Href means no navigation.
            if (index == -1)
            {
                return;
            }

            // Set up the payload message
            NavigationMessage.Current = new MediaNavigationMessage(images, index);

            var url = String.Format(CultureInfo.InvariantCulture,
                                            "/CydeNo;component/UIProcess/FullScreenImagePage.xaml");

            Application.Current.Navigate(new Uri(url, UriKind.Relative));
        }

        /// <summary>
        /// Returns null when the view model has no place or editorials. Otherwise it returns the
        /// place images whose supplier Href matches the supplier of the first editorial whose
        /// supplier has the tapped image's supplier Href. The array can be empty.
        /// </summary>
        private ImageContent[] GetSupplierImages(ImageContent image)
        {
            if (viewModel == null || viewModel.Place == null || viewModel.Place.Editorials == null)
            {
                return null;
            }

            List<ImageContent> imgs = new List<ImageContent>();

            if (image != null && image.Supplier != null && viewModel.Place.Editorials != null)
            {
                foreach (var supplier in viewModel.Place.Editorials.Items.Select(item => item.Supplier).Where(supplier => supplier != null && supplier.Href == image.Supplier.Href))
                {
                    imgs.AddRange(viewModel.Place.Images.Items.Where(img => supplier.Href == img.Supplier.Href));
                    // Only the first matching supplier is used, so images are never added twice.
                    break;
                }
            }
            return imgs.ToArray();
        }
    }
}

/*
 * Opens the collection edit page for a Collection passed as the parameter or, failing that, the
 * view model's current collection; with neither, nothing happens.
 */
using System;
using System.Windows;
using CydeNo.Services;
using CydeNo.Services.Entities;
using CydeNo.Navigation;
using CydeNo.UIProcess.ViewModels;

namespace CydeNo.UIProcess.Commands
{
    internal class RenameCollectionCommand : BaseCommand
    {
        private readonly CollectionsViewModel model;

        public RenameCollectionCommand(CollectionsViewModel model = null)
        {
            this.model = model;
        }

        public override void Execute(object parameter)
        {
            var collection = parameter as Collection ?? (this.model == null ? null : this.model.CurrentCollection);
            if (collection == null)
            {
                return;
            }

            // The collection reaches the edit page through the shared NavigationMessage.Current,
            // which is set before navigating; the URI carries no data.
            NavigationMessage.Current = new EditCollectionNavigationMessage(false, collection);
            Application.Current.Navigate(new Uri("/CydeNo;component/UIProcess/EditCollectionPage.xaml", UriKind.Relative));                
        }
    }
}

/*
 * Opens the place details page for a search result and reports the navigation to analytics first.
 * Execute rejects null or invalid results and builds a PlaceDetailsNavigationMessage. It passes
 * the base AnalyticsCommand the activity, the result and this command's entry point. It then
 * stores the message in NavigationMessage.Current and navigates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using CydeNo.Navigation;
using CydeNo.Services.Analytics;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents.Helper;
using CydeNo.OneWorld;

namespace CydeNo.UIProcess.Commands
{
    /// <summary>
    /// Represents commands which navigates to ad detail pages.
    /// </summary>
    public class NavigateToAdCommand : AnalyticsCommand
    {
        /// <summary>
        /// Sent with every analytics report, so the event records where the navigation started.
        /// </summary>
        private readonly AnalyticsService.EntryPoint entryPoint;


        /// <summary>
        /// Initializes a new instance of the <see cref="NavigateToAdCommand"/> class.
        /// </summary>
        public NavigateToAdCommand(AnalyticsService.EntryPoint entryPoint)
            : base()
        {
            this.entryPoint = entryPoint;
        }

        /// <summary>
        /// Determines the method to be called when this command is invoked.
        /// </summary>
        /// <param name="parameter">Data used by the command.</param>
        public override void Execute(object parameter)
        {
            CydeNo.Services.Entities.Place.SearchResult place = parameter as CydeNo.Services.Entities.Place.SearchResult;

            if(place == null || place.IsInvalid)
            {
                return;
            }

            var navMsg = CreateNavigationMessage(place);
            if(navMsg == null)
            {
                return;
            }
            // Raises Executed through the base class before navigating; nothing is reported when
            // the place was rejected above.
            Execute(parameter, new Dictionary<object, object> 
                                { { AnalyticsService.HACObjectKeys.Activity, AnalyticsService.HACActivity.AdDetails }, 
                                  { AnalyticsService.HACObjectKeys.SearchResult, place}, 
                                  { AnalyticsService.HACLogParameters.EntryPoint, 
                                    this.entryPoint } });

            NavigationMessage.Current = navMsg;
            // A new GUID in tombstoneId gives every navigation a distinct URI, even when the same
            // place is opened twice.
            Application.Current.Navigate(new Uri(String.Format("/CydeNo;component/UIProcess/PlaceDetailsPage.xaml?tombstoneId=" + Uri.EscapeDataString(Guid.NewGuid().ToString())), UriKind.RelativeOrAbsolute)); 
        }

        private PlaceDetailsNavigationMessage CreateNavigationMessage(CydeNo.Services.Entities.Place.SearchResult place)
        {
            if (place == null || place.IsInvalid)
            {
                return null;
            }

            var msg = new PlaceDetailsNavigationMessage(place, false);

            // When the message has no nearby title, the first line of the address in the
            // PlacesHeaderAddress format is used. It is cleaned, its line breaks become spaces,
            // and the text is URI-escaped.
            if (string.IsNullOrEmpty(msg.NearbyTitle) && place.Address != null)
            {
                msg.NearbyTitle = Uri.EscapeDataString(AddressHelper.CleanupFormattedAddress(CydeNo.OneWorld.Address.GetFormattedAddress(place.Address, "PlacesHeaderAddress")[0]).Replace('\n', ' ' ));
            }

            return msg;
        }
    }
}

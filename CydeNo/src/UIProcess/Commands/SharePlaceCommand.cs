/*
 * Shares the place held by a PlacesViewModel by storing a ShareNavigationMessage as the current
 * navigation message and opening the share page. The link is the place's own share link or one
 * built from its rounded coordinates and share text, and an analytics entry is sent before
 * navigation.
 */
using CydeNo.Navigation;
using CydeNo.Services;
using CydeNo.Services.Analytics;
using CydeNo.UIComponents.Helper;
using CydeNo.UIProcess.ViewModels;
using System;
using System.Collections.Generic;
using System.Windows;
using CydeNo.i18n;
using CydeNo.Services.Entities;
using CydeNo.Services.Entities.Place;

namespace CydeNo.UIProcess.Commands
{
    class SharePlaceCommand : AnalyticsCommand
    {
        readonly PlacesViewModel placeModel;

        public SharePlaceCommand(PlacesViewModel model)
            : base()
        {
            placeModel = model;
        }

        public override void Execute(object parameter)
        {
            try
            {
                Place place = placeModel.Place;
                if (place != null)
                {
                    // Places with an Id are shared by title, others by their formatted address.
                    string shareMessage = place.Id != null ? place.Title : AddressHelper.FormatAsSearchResultAddress(place.Address);
                    string shareLink = place.ShareLink;

                    if (string.IsNullOrEmpty(shareLink))
                    {
                        // Coordinates are rounded to five decimals, so 52.5308123 becomes
                        // 52.53081, and the share text is URI-escaped into the path.
                        shareLink = Application.Current.Resources["SharePlaceURL"] +
                           Helper.Template("l/{0},{1}/{2}", Math.Round(place.Location.Latitude, 5), Math.Round(place.Location.Longitude, 5), Uri.EscapeUriString(shareMessage));
                    }

                    var hacParams = new Dictionary<object, object>()            
                    { 
                        { Services.Analytics.AnalyticsService.HACObjectKeys.Activity, AnalyticsService.HACActivity.SharePlace}, 
                        { Services.Analytics.AnalyticsService.HACObjectKeys.Place, place}
                    };

                    this.Execute(this, hacParams);
                    
                    NavigationMessage.Current = new Navigation.ShareNavigationMessage()
                    {
                        Url = shareLink,
                        Title = shareMessage,
                        Message = LocalizedResourceStrings.PLACE_SHARE_MESSAGE,
                        AlternativeMessage = LocalizedResourceStrings.PLACE_SHARE_MESSAGE
                    };
                }

                // Outside the null check, so the share page opens even with no place and no new
                // navigation message; any exception from these steps ends the command without a
                // message.
                Application.Current.GetRootFrame().Navigate(new Uri("/CydeNo;component/UIProcess/SharePage.xaml", UriKind.RelativeOrAbsolute));              
            }
            catch (Exception)
            {
            }
        }
    }
}

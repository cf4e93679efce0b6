/*
 * Shares the route held by a DirectionsViewModel: it builds a link from the route provider's
 * start, end and transport mode, writes share texts with the destination name and, when starting
 * from the user's position, the travel time. The result goes into a ShareNavigationMessage set as
 * the current navigation message before the share page is opened.
 */
using CydeNo.i18n;
using CydeNo.Extensions;
using CydeNo.Navigation;
using CydeNo.Services;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents.Helper;
using CydeNo.UIComponents.Routes.RouteEngines;
using CydeNo.UIProcess.ViewModels;
using System;
using System.Globalization;
using System.Windows;

namespace CydeNo.UIProcess.Commands
{
    class ShareRouteCommand : BaseCommand
    {
        readonly DirectionsViewModel routeModel;

        public ShareRouteCommand(DirectionsViewModel model)
            : base()
        {
            routeModel = model;
        }

        /// <summary>
        /// Command method implementing the logic of the command.
        /// </summary>
        /// <param name="parameter">Input parameter of the command, can be inherited from ICommand implementation class.</param>
        public override void Execute(object parameter)
        {
            try
            {
                string routeType = string.Empty;
                ManagedRoute route = routeModel.RouteProvider.GetRoute(routeModel.RouteProvider.CurrentMode) as ManagedRoute;
               
                // The travel time stays empty when the current mode's route is not a ManagedRoute.
                string ETA = route == null ? string.Empty : DirectionsHelper.GetLocalizedBaseTime(Convert.ToInt32(route.Duration), false);
                SearchResult start = routeModel.RouteProvider.Start;
                SearchResult end = routeModel.RouteProvider.End;
            
                string endPlaceTitle = !string.IsNullOrEmpty(end.Id) ? end.Title : AddressHelper.FormatAsSearchResultAddress(end.Address);

                // Walk and public transport get the same route type and avoid list; any other mode
                // adds no route type at all.
                switch (routeModel.RouteProvider.CurrentMode)
                {
                    case RouteProvider.TransportMode.Car:
                        routeType = "&route_type=economic&avoid=dirtroads";
                        break;
                    case RouteProvider.TransportMode.Walk:
                        routeType = "&route_type=shortest&avoid=motorways,railferries";
                        break;
                    case RouteProvider.TransportMode.Pt:
                        routeType = "&route_type=shortest&avoid=motorways,railferries";
                        break;
                }

                // For a start at 52.5308123, 13.3849981 the link begins "?start=52.53081,13.385";
                // a destination with an Id and a non-empty title gets ",title" appended after its
                // coordinates, escaped.
                string shareLink = Application.Current.Resources["ShareRouteURL"] +
                       Helper.Template("?start={0},{1}&hu&destination={2},{3}{4}&transport_mode={5}{6}",
                       Math.Round(start.Location.Latitude, 5), Math.Round(start.Location.Longitude, 5),
                       Math.Round(end.Location.Latitude, 5), Math.Round(end.Location.Longitude, 5),
                       (end.Id == null ? string.Empty : (string.IsNullOrEmpty(end.Title) ? string.Empty : "," + string.Format(CultureInfo.InvariantCulture, "{0}", Uri.EscapeDataString(end.Title)))),
                       routeModel.RouteProvider.CurrentMode, routeType);


                string shareMessage, shareAlternativeMessage;

                // A route not starting at the user's position is shared as a planned route without
                // travel time.
                if (!start.IsMyPosition)
                {
                    shareMessage = string.Format(LocalizedResourceStrings.ROUTE_SHARE_MESSAGE_PLANNEDROUTE, endPlaceTitle);
                    // A message of 115 characters or fewer is also used as the alternative; a
                    // longer one is replaced by the shorter planned-route text.
                    shareAlternativeMessage =  (shareMessage.Length <= 115) ? shareMessage : string.Format(LocalizedResourceStrings.ROUTE_SHARE_ALTERNATIVE_MESSAGE_PLANNEDROUTE);
                }
                else
                {
                    shareMessage = string.Format(LocalizedResourceStrings.ROUTE_SHARE_MESSAGE_TEMPLATE, endPlaceTitle, ETA);
                    // Same length rule, with the shorter template keeping only the travel time.
                    shareAlternativeMessage = (shareMessage.Length <= 115) ? shareMessage : string.Format(LocalizedResourceStrings.ROUTE_SHARE_ALTERNITIVE_MESSAGE_TEMPLATE, ETA);
                }

                NavigationMessage.Current = new Navigation.ShareNavigationMessage()
                {
                    Url = shareLink,
                    Title = LocalizedResourceStrings.ROUTE_SHARE_MESSAGE_SUBJECT,
                    Message = shareMessage,
                    AlternativeMessage = shareAlternativeMessage
                };

                // Any exception while building the link or texts ends the command without opening
                // the share page.
                Application.Current.GetRootFrame().Navigate(new Uri("/CydeNo;component/UIProcess/SharePage.xaml", UriKind.RelativeOrAbsolute));
            }
            catch (Exception)
            {
            }
        }
    }
}

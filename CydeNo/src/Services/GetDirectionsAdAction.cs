/*
 * Turns an ad's call-to-action into navigation to the directions page for the advertised spot. The
 * constructor parses the coordinate pair and builds the navigation command once, so bad data fails
 * when the action is created rather than when it is tapped.
 */
using System;
using System.Device.Location;
using System.Globalization;
using CydeNo.Navigation;
using CydeNo.Services.Analytics;
using CydeNo.Services.Dto.Ads;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents;
using CydeNo.UIComponents.Ads;
using CydeNo.UIProcess.Commands;

namespace CydeNo.Services
{
    public class GetDirectionsAdAction : AdAction
    {
        private readonly ContextChangeCommand command;

        public GetDirectionsAdAction(TeaserCallToActionResponse action, string businessName)
            : base(action)
        {
            // Spaces are removed before the split, so "52.5, 13.4" becomes "52.5,13.4" and then
            // yields exactly two parts.
            string[] coordinates = action.Data.Replace(" ", string.Empty).Split(',');
            if (coordinates.Length != 2)
            {
                throw new ArgumentException("GetDirectionsAdAction: more than 2 coordinates were sent");
            }

            // Invariant culture makes '.' the decimal separator whatever the phone's region. A
            // part that is not a number makes double.Parse throw a FormatException here.
            GeoCoordinate coordinate = new GeoCoordinate(double.Parse(coordinates[0], CultureInfo.InvariantCulture),
                double.Parse(coordinates[1], CultureInfo.InvariantCulture));

            // The route target is a SearchResult holding only the parsed coordinate and the
            // business name as its title.
            command = new ContextChangeCommand("/CydeNo;component/UIProcess/DirectionsPage.xaml",
                new DirectionsNavigationMessage(NavigationMessageType.ViewRoute,
                    new SearchResult { Location = coordinate, Title = businessName }, null, null),
                isDialogPageMessage: false, 
                entryPoint:CydeNo.Services.Analytics.AnalyticsService.EntryPoint.Other);
        }

        public override AdActionType ActionType
        {
            get { return AdActionType.Directions; }
        }

        public override void Execute(AdActionPlacement placement)
        {
            // The navigation runs before the base class handles the placement.
            command.Execute(null);
            base.Execute(placement);
        }
    }
}

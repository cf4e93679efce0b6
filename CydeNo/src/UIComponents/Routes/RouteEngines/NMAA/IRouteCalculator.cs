/*
 * Declares only a callback delegate that receives a sender and ManagedRoutingProgressEventArgs.
 */
using CydeNo.Extensions;
using CydeNo.Services.Entities.Place;
using CydeNo.Services.Entities;

namespace CydeNo.UIComponents.Routes.RouteEngines.NMAA
{
    public delegate void RouteCalculationResultHandler(object sender, ManagedRoutingProgressEventArgs args);
}

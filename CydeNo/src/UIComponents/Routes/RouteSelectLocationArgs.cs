/*
 * Declares only RouteResultHandler, which takes a sender and RouteResultArgs.
 */
using CydeNo.Extensions;
using CydeNo.Services;
using CydeNo.Services.Entities.Place;

namespace CydeNo.UIComponents.Routes
{
    public delegate void RouteResultHandler(object sender, RouteResultArgs args);
}

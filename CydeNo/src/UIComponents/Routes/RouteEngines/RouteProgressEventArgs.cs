namespace CydeNo.UIComponents.Routes.RouteEngines
{
    /// <summary>
    /// A delegate for handling route property changed notification
    /// </summary>
    /// <param name="sender">The object sending the notification</param>
    public delegate void RouteHandler(object sender, RouteProvider.TransportMode mode, bool failed=false);
}

/*
 * Carries a routing outcome: the error code, route and violated options. These come from a bare
 * error or are copied from router progress args, and callers set the navigability, licensing and
 * timeout flags afterwards.
 */
#region Using directives

using Nokia.CALTATO;

#endregion

namespace Drive.Services.Interfaces
{
	public class RoutingArgs
	{
		public RoutingArgs(RouterError error)
		{
			ErrorCode = error;
			Route = null;
			ViolatedOptions = 0;
		}

		public RoutingArgs(IRoutingProgressArgs args)
		{
			ErrorCode = args.ErrorCode;
            Route = args.Route;
            ViolatedOptions = args.ViolatedOptions;

		    // A no-route result whose violated options equal DriveBans is reported as success,
		    // while ViolatedOptions still shows DriveBans.
		    if (args.ErrorCode == RouterError.NoRouteFound && args.ViolatedOptions == ViolatedOptions.DriveBans)
		    {
		        ErrorCode = RouterError.None;
		    }
		}

		public RouterError ErrorCode { get; private set; }
		public IRoute Route { get; private set; }
		public ViolatedOptions ViolatedOptions { get; private set; }
		public bool IsRouteNavigatable { get; set; }
		public bool IsRoutePartiallyNavigatable { get; set; }
        public bool IsRouteLicensed { get; set; }
        public bool IsTimeout { get; set; }
	}
}

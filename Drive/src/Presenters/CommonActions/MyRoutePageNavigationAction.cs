using System;
using Drive.FrameworkExtensions;
using Drive.Model;
using Drive.ProtocolHandlers;
using System.Collections.Generic;

namespace Drive.Presenters.CommonActions
{
    /// <summary>
    /// Static helper run when a page is reached by URI, to decide whether the back stack has to be
    /// cleared before the route page is shown.
    /// </summary>
    public class MyRoutePageNavigationAction
    {
        //this method removes all backentries in the navigator if the destination page url
        // is myroute page and application has been opened by the live tile
        //it is necessary to get correct pivot item to be shown to the user
        public static bool RemoveBackEntriesIfFromLiveTile(Uri uri)
        {
            var handledLocally = false;
            // A null handler means the URI is not a protocol link, so nothing is cleared and the
            // edit state is left as it is.
            IProtocolHandler protocolHandlerFromUrl = ProtocolManager.GetProtocolHandler(uri.OriginalString);
            if (protocolHandlerFromUrl != null)
            {
                IDictionary<string, string> innerParams;
                var protocolParams = protocolHandlerFromUrl.TryParseParameters(out innerParams);
                // Reads the "view" key from the parsed parameters, if present.
                string view;
                if (protocolParams != null && protocolParams.TryGetValue("view", out view) && view == "myroute")
                {
                    // Clearing the back stack here lets the route page open on the right pivot
                    // item instead of one restored from earlier navigation.
                    NavigationHelper.RemoveAllBackEntries();
                    handledLocally = true;
                }
                //set editstate to null if reached live tile
                ApplicationModel.Instance.CommuteEditInfo.SetCurrentEditState(Entities.CommuteEditInfo.EditState.None);
            }
            // True only when the back entries were cleared for the route view.
            return handledLocally;
        }
    }
}

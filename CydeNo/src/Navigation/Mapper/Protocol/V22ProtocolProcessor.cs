/*
 * Builds on V21ProtocolProcessor by adding the minor 2 handler for exploring places after the
 * inherited handlers.
 */
using System.Collections.Generic;

namespace CydeNo.Navigation.Mapper.Protocol
{
    class V22ProtocolProcessor : V21ProtocolProcessor
    {
        public V22ProtocolProcessor()
        {
            this.ActionHandlers.AddRange(SupportedHandlers());
        }

        private static IEnumerable<IActionNounUriHandler> SupportedHandlers()
        {
            yield return new V22ExplorePlacesProtocolHandler();
        }
    }
}

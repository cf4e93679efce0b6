/*
 * Builds on V20ProtocolProcessor by registering the minor 1 place details handler after the
 * inherited V20 handlers.
 */
using System.Collections.Generic;

namespace CydeNo.Navigation.Mapper.Protocol
{
    class V21ProtocolProcessor : V20ProtocolProcessor
    {
        public V21ProtocolProcessor()
        {
            this.ActionHandlers.AddRange(SupportedHandlers());
        }

        private static IEnumerable<IActionNounUriHandler> SupportedHandlers()
        {
            yield return new V21PlacesDetailsProtocolHandler();
        }
    }
}

/*
 * Builds on V22ProtocolProcessor by adding the minor 3 directions handler. ProtocolResolver
 * registers this processor for all major 2 requests.
 */
using System.Collections.Generic;

namespace CydeNo.Navigation.Mapper.Protocol
{
    class V23ProtocolProcessor : V22ProtocolProcessor
    {
        public V23ProtocolProcessor()
        {
            this.ActionHandlers.AddRange(SupportedHandlers());
        }

        private static IEnumerable<IActionNounUriHandler> SupportedHandlers()
        {
            yield return new V23DirectionsProtocolHandler();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using CydeNo.Services;

namespace CydeNo.Navigation.Mapper.Protocol
{
    class V20ProtocolProcessor : ProtocolProcessorBase
    {
        /// <summary>
        /// Registers the handlers supported by the V20 URI processor
        /// </summary>
        public V20ProtocolProcessor()
        {
            // Base constructors run first, so in V23ProtocolProcessor the list holds the V20
            // handlers, then the V21, V22 and V23 additions, in that order.
            this.ActionHandlers.AddRange(SupportedHandlers());
        }

        private static IEnumerable<IActionNounUriHandler> SupportedHandlers()
        {
            yield return new V20ShowMapProtocolHandler();
            yield return new V20ShowPinProtocolHandler();
            yield return new V20ExplorePlacesProtocolHandler();
            yield return new V20SearchPlacesProtocolHandler();
            yield return new V20DirectionsProtocolHandler();
            yield return new V20WalkGuidanceProtocolHandler();
            yield return new V20PlacesDetailsProtocolHandler();
        }

        /// <summary>
        /// Returns the major version of this processor
        /// </summary>
        public override int MajorVersion
        {
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// Determines the URI transformation to be applied.
        /// </summary>
        /// <param name="uri">Original Uri from the external application.</param>
        /// <param name="version">Extracted version from the original Uri.</param>
        /// <returns>
        /// Uri routing the request to the right place inside the application.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">uri</exception>
        public override Uri Handle(Uri uri, ProtocolVersion? version)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }

            var scheme = uri.Scheme;
            // A path of "/show/map" splits to ["show", "map"]. A path of "/show" or "/show/map/x"
            // does not give exactly two segments, so it returns null.
            var verbs = uri.AbsolutePath.Split("/".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            if (verbs.Length != 2 || string.IsNullOrEmpty(verbs[0]) || string.IsNullOrEmpty(verbs[1]))
            {
                return null;
            }

            var action = verbs[0];
            var noun = verbs[1];

            // A link newer than the newest handler is left unhandled, so the caller reports it as
            // unsupported.
            if (version.HasValue && version.Value.ToVersion() > GetVersion())
            {
                return null;
            }

            // With no version, this list is empty and every request returns null.
            var validHandlers = GetValidHandlers(this.ActionHandlers, version);

            // First, get only handlers that match our scheme, action, and noun.
            var scopedHandlers = validHandlers.FirstOrDefault(x => x.Scheme.Equals(scheme, StringComparison.OrdinalIgnoreCase)
                                                                                    && x.Action.Equals(action, StringComparison.OrdinalIgnoreCase)
                                                                                    && x.Noun.Equals(noun, StringComparison.OrdinalIgnoreCase));

            // No handler for this scheme, action and noun at this minor version gives null, and
            // ProtocolResolver treats that as unsupported.
            if (scopedHandlers == null)
            {
                return null;
            }

            // The chosen handler gets a freshly parsed query dictionary, which it may change or
            // add to.
            return scopedHandlers.Handle(uri.ParseQueryString());
        }

        private static IEnumerable<IActionNounUriHandler> GetValidHandlers(IEnumerable<IActionNounUriHandler> allHandlers, ProtocolVersion? version)
        {
            // Handlers newer than the request's minor are dropped, and the rest are ordered newest
            // first, so FirstOrDefault picks the newest match. For example, a directions request
            // at minor 2 skips V23DirectionsProtocolHandler (minor 3) and falls to a lower-minor
            // directions handler. Handlers with the same minor keep their registration order.
            var validHandlers =
                allHandlers.Where(_ => version.HasValue)
                .Where(handler => handler.MinorVersion <= version.Value.Minor)
                .OrderByDescending(handler => handler.MinorVersion);

            return validHandlers;
        }
    }
}

/*
 * Parses parameters into a name-value dictionary and reports problems through a second dictionary
 * passed out.
 */
using System.Collections.Generic;

namespace Drive.ProtocolHandlers
{
    public interface IProtocolHandler
    {
        IDictionary<string, string> TryParseParameters(out IDictionary<string, string> errors);
    }
}

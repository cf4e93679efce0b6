/*
 * Holds a service URL and an authentication header as settable strings.
 */
namespace EvvoLor.Backends
{
    internal class ServiceConfiguration
    {
        public string ServiceUrl { get; set; }

        public string AuthenticationHeader { get; set; }
    }
}
